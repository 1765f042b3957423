/*
 * A UI graphic that animates a page turn by writing a shader parameter over time. The material is
 * created on first access and receives both page textures through SetTexture, which OnValidate
 * also reruns. Play, Pause and Stop only change curTime and isPlaying, and Update reads these each
 * frame to advance the timer and push the curve value to _PageTurnRatio.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CoreFoundation;

namespace ExtraFoundation.Components
{
    public class PageCurlEffect : Graphic
    {
        [SerializeField]
        private Texture2D firstPage = null;
        [SerializeField]
        private Texture2D secondPage = null;

        public override Material defaultMaterial
        {
            get
            {
                // The material is created once per component. SetTexture reads defaultMaterial
                // again, but m_Material is already assigned by then, so it returns the new
                // material without recursing.
                if(m_Material == null)
                {
                    m_Material = new Material(Shaders.Find("MelvaLio/UI/PageCurl"));
                    SetTexture();
                }
                return m_Material;
            }
        }

        [SerializeField]
        private float time = 1f;

        [SerializeField]
        private AnimationCurve pageTurnRatio = AnimationCurve.Linear(0, 1, 1, 0);

        [SerializeField]
        private bool playOnAwake = true;

        private float curTime = 0f;

        private bool isPlaying = false;

        public void SetTexture(Texture2D first, Texture2D second)
        {
            firstPage = first;
            secondPage = second;
            SetTexture();
        }

        public void Play(float startTime)
        {
            // A start time outside 0..time is clamped, so Play(5) with time = 1 starts at the end
            // of the turn.
            startTime = Mathf.Clamp(startTime, 0f, time);
            curTime = startTime;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
            // Infinity keeps curTime above time, so Update bails out until Play resets it; Pause
            // instead leaves curTime where it was.
            curTime = float.PositiveInfinity;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if(playOnAwake)
            {
                Play(0f);
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            SetTexture();
        }

        private void Update()
        {
            if(curTime > time || !isPlaying)
            {
                isPlaying = false;
                return;
            }
            curTime += Time.deltaTime;
            float ratio = pageTurnRatio.Evaluate(curTime / time);
            ratio = Mathf.Clamp01(ratio);
            defaultMaterial.SetFloat("_PageTurnRatio", ratio);
        }

        private void SetTexture()
        {
            defaultMaterial.SetTexture("_FirstPageTex", firstPage);
            defaultMaterial.SetTexture("_SecondPageTex", secondPage); 
        }
    }
}
