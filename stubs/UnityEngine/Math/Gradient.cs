// Stand-in for the Unity engine's Gradient and GradientColorKey (UnityEngine): colour keys blended linearly,
// evaluated for real; alpha is 1 throughout, as the default alpha keys give (nothing sets others).
using System;

namespace UnityEngine
{
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public partial class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        // Copies of the keys, in time order.
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                m_ColorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // The colour at time 0 to 1; before the first key and after the last the end key holds.
        public Color Evaluate(float time)
        {
            Color color = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_ColorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    color = m_ColorKeys[0].color;
                }
                else if (i == n)
                {
                    color = m_ColorKeys[n - 1].color;
                }
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    color = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }
            color.a = 1f;
            return color;
        }
    }
}
