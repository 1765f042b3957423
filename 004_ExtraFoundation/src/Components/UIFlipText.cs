/*
 * Text that reaches its target string by flipping each character through a set of letters of the
 * same kind, one step per interval. Setting text stores the target, and Prepare picks a kind and a
 * start letter for each position. Update then calls Replace every flipInterval seconds until all
 * characters match, after which the exact target is shown and stepping stops. Each position's
 * progress is packed into one int of nextWordsCtlData.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [Serializable]
    [AddComponentMenu("MelvaLio/Extra/UIFlipText")]
    public class UIFlipText : Text
    {
        /// <summary>
        /// Seconds between flip steps; at 0.5 one pass through the ten digits takes about five
        /// seconds.
        /// </summary>
        public float flipInterval = 0.5f;
        [NonSerialized]
        public string destString = "";

        private float remainTimeToChange = -1;

        /// <summary>
        /// Letter sets indexed by kind: 0 digits, 1 lowercase, 2 uppercase, 3 characters above 255.
        /// </summary>
        public static char[][] lettersByType;
        static UIFlipText()
        {
            lettersByType = new char[][] {
                "0123456789".ToCharArray(),
                "abcdefghi".ToCharArray(),
                "ABCDEFGHI".ToCharArray(),
                "真龙传奇装备武器".ToCharArray(),
            };
        }

        private char[] nextChars;
        /// <summary>
        /// Per position, bits 8 and up hold the next index into the set, bits 4 to 7 the kind, and
        /// bits 0 to 3 how many times the set has wrapped; index 3, kind 2 and one wrap give
        /// 3&lt;&lt;8 | 2&lt;&lt;4 | 1 = 801.
        /// </summary>
        private int[] nextWordsCtlData;

        public override string text
        {
            set
            {
                destString = value;
                // Apart from an empty target, the shown text is not changed here; the first
                // Replace puts the new letters on screen.
                Prepare();
            }
        }

        public void Update()
        {
            // 如果没有设置过目标字符则不刷新
            if (nextChars == null)
                return;

            // remainTimeToChange starts at -1, so the first Update after a target is set steps at
            // once.
            if (remainTimeToChange > 0)
            {
                remainTimeToChange -= Time.deltaTime;
            }
            else
            {
                remainTimeToChange = flipInterval;
                Replace();
            }
        }

        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper toFill)
        {
            base.OnPopulateMesh(toFill);
        }

        void Prepare()
        {
            // An empty target clears the shown text at once; there is nothing to flip through.
            if (string.IsNullOrEmpty(destString))
            {
                base.text = destString;
                return;
            }

            nextChars = destString.ToCharArray();
            if (nextChars == null)
                return;

            // The buffer only grows; a stored index is kept when the new character has the same
            // kind, so the flip carries on from where that position stood.
            if (nextWordsCtlData == null || nextWordsCtlData.Length < nextChars.Length)
                nextWordsCtlData = new int[nextChars.Length];

            char c;
            int type;
            int idx;
            int lastType;
            for (int i = 0; i < destString.Length; i++)
            {
                c = destString[i];
                if (char.IsNumber(c))
                    type = 0;
                else if (c > 255)
                    type = 3;// 中文
                else
                    type = char.IsUpper(c) ? 2 : 1;

                idx = nextWordsCtlData[i] >> 8;
                lastType = (nextWordsCtlData[i] & 255) >> 4;
                // A change of kind, or an index past the end of the set, restarts that position at the
                // first letter of the set.
                if (lastType != type || idx >= lettersByType[type].Length)
                {
                    idx = 0;
                }

                nextWordsCtlData[i] = (idx << 8) | ((type << 4) | 0);
                nextChars[i] = lettersByType[type][idx];
            }
        }

        void Replace()
        {
            var somethingModified = false;
            char dest;
            int type;
            int idx;
            int ctlNum;
            for (int i = 0; i < destString.Length; i++)
            {
                dest = destString[i];
                if (dest == nextChars[i])
                    continue;

                somethingModified = true;

                if (char.IsNumber(dest))
                    type = 0;
                else if (dest > 'z')
                    type = 3;// 中文
                else
                    type = char.IsUpper(dest) ? 2 : 1;

                idx = nextWordsCtlData[i] >> 8;
                type = (nextWordsCtlData[i] & 255) >> 4;
                ctlNum = nextWordsCtlData[i] & 15;
                // Past the end of the set, the first time restarts the cycle at its first letter
                // and counts one wrap; after that the target character itself is shown, so a
                // character missing from its set, such as 'z', lands after two passes.
                if (idx < lettersByType[type].Length)
                {
                    nextChars[i] = lettersByType[type][idx++];
                }
                else
                {
                    if (ctlNum > 0)
                        nextChars[i] = dest;
                    else
                    {
                        ctlNum += 1;
                        idx = 0;
                        nextChars[i] = lettersByType[type][idx++];
                    }
                }

                nextWordsCtlData[i] = (idx << 8) | ((type << 4) | ctlNum);
            }

            if (somethingModified)
            {
                base.text = new string(nextChars);
            }
            else
            {
                // Once every character matches the target, it is shown (a target made only of
                // first letters, such as "0", matched without a step) and clearing nextChars stops
                // Update from stepping.
                base.text = destString;
                nextChars = null;
            }
        }
    }
}
