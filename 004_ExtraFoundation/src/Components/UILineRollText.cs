/*
 * Animates a change of displayed text by rolling lines vertically through this object's rect, like
 * a counter. Assigning text calls Prepare, which builds two Text children on first use, picks a
 * starting frame for each character and starts the roll. Update then moves both items each frame.
 * Whenever the front item leaves the rect, Update moves it behind the other and calls Replace to
 * give it the next frame. Each character steps through a table chosen by its kind until it matches
 * the target, and the roll stops once a frame equals the whole target string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 使用此组件的RectTransform的sizeDelta作为RollText的Item的sizeDelta
    /// </summary>
    [AddComponentMenu("MelvaLio/Extra/UILineRollText")]
    public class UILineRollText : MonoBehaviour
    {
        /// <summary>
        /// Tables indexed by character kind as Prepare assigns it: 0 digits, 1 lower case, 2 upper
        /// case, 3 characters above code 255.
        /// </summary>
        public static char[][] lettersByType = new char[][]{
		    "0123456789".ToCharArray(),
            "abcdefghi".ToCharArray(),
		    "ABCDEFGHI".ToCharArray(),
		    "真龙传奇装备武器".ToCharArray()
	    };

        //是否是向上的
        public bool isUp = true;

        //滚动一行完成时间
        public float onceRollMs = 600;

        //每一行之间的间隔
        public float lineInterval = 10;

        //一次性滚动到位
        public bool skipOnceRoll = false;

        public UnityEngine.Color color = UnityEngine.Color.white;

        public Font font;

        public int fontSize = 30;

        public TextAnchor align = TextAnchor.UpperLeft;

        [NonSerialized]
        public string destString = "";

        /// <summary>
        /// Distance of one roll step, which is the rect height plus lineInterval; PrepareTextItems
        /// sets it.
        /// </summary>
        private float itemHeigh = 30;

        /// <summary>
        /// True while Update moves the items; Prepare sets it and Update clears it once no frames
        /// remain.
        /// </summary>
        private bool changeing = false;

        /// <summary>
        /// The rolling Text objects, front item first; Update rotates this array rather than
        /// reordering children.
        /// </summary>
        private UnityEngine.UI.Text[] items = null;

        private UnityEngine.UI.RectMask2D mask = null;

        public string text
        {
            get { return destString; }
            set
            {
                destString = value;
                this.Prepare();
                // The flag is cleared after each assignment, so setting skipOnceRoll affects only
                // the next assignment.
                skipOnceRoll = false;
            }
        }

        /// <summary>
        /// Characters of the next frame to show; null once the target frame has been produced or
        /// when the target is empty.
        /// </summary>
        private char[] nextChars;

        /// <summary>
        /// One packed int per character: table index in bits 8 and up, kind in bits 4 to 7, pass
        /// count in bits 0 to 3. The array only grows, so a character keeps its index across
        /// assignments while its kind is unchanged.
        /// </summary>
        private int[] nextWordsCtlData;

        public void Update() {
            if (!changeing) return;
            
            // Speed is one itemHeigh per onceRollMs; e.g. a 30-high rect with lineInterval 10
            // gives 40 units per 600 ms, about 66.7 units per second.
            float unitsPerSecond = 1000f*itemHeigh / onceRollMs;
            float moveLength = unitsPerSecond * UnityEngine.Time.deltaTime;
            var first = items[0];
            var firstPos = first.rectTransform.anchoredPosition;
            // Rolling up (sign -1) raises y, so the other items rest below the front one at
            // negative y.
            int sign = isUp ? -1 : 1;
            firstPos.y -= sign* moveLength;
            // The front item counts as out once it has moved a full step past its rest position at
            // 0.
            bool isout = sign > 0? firstPos.y < -itemHeigh : firstPos.y > itemHeigh;
            if (isout) {
                // Rolling continues only while Replace has frames left. When it is done, the items
                // snap to their rest positions and this frame's move is skipped, leaving the final
                // frame exactly at y 0.
                changeing = nextChars != null;
                for (int i = 0; i < items.Length - 1; i++) {
                    items[i] = items[i + 1];
                    
                    if (!changeing) {
                        firstPos.y = i*sign*itemHeigh;
                        items[i].rectTransform.anchoredPosition = firstPos;
                    }
                }
                items[items.Length - 1] = first;

                if (!changeing) {
                    firstPos.y = (items.Length - 1)*sign*itemHeigh;
                    first.rectTransform.anchoredPosition = firstPos;
                    return;
                }
                
                // The recycled item goes one step behind the other item, so the gap between them
                // stays itemHeigh.
                firstPos.y = items[items.Length - 2].rectTransform.anchoredPosition.y + sign*itemHeigh;
                first.rectTransform.anchoredPosition = firstPos;

                Replace(first);
            }

            // This also moves the item just recycled, so every item keeps the same spacing.
            for (int i = 0; i < items.Length; i++) {
                first = items[i];
                firstPos = first.rectTransform.anchoredPosition;
                firstPos.y -= sign * moveLength;
                first.rectTransform.anchoredPosition = firstPos;
            }
        }

        /// <summary>
        /// Outside play mode only, this removes the generated Text objects; the mask component
        /// stays.
        /// </summary>
        public void ClearInEditor() {
            if (Application.isPlaying) return;
            if (items == null) return;
            foreach (var it in items) DestroyImmediate(it.gameObject);
            items = null;
        }

        /// <summary>
        /// 初始化滚动条目
        /// </summary>
        /// <param name="count">滚动几行</param>
        /// <param name="parent">Item容器</param>
        private void PrepareTextItems(int count, Transform parent) {
            // Items and mask are built once; later calls only resize and recolor the items, and
            // reposition them when idle.
            if (items == null) {
                //滚动项
                items = new Text[count];
                for (int i = 0; i < count; i++) {
                    //新建文本
                    GameObject txtItem = new GameObject("Text");
                    txtItem.transform.SetParent(parent);
                    txtItem.AddComponent<Text>();
                    txtItem.transform.localScale = new Vector3(1f, 1f, 1f);

                    UnityEngine.UI.Text txt = txtItem.GetComponent<UnityEngine.UI.Text>();
                    txt.font = font;
                    txt.fontSize = fontSize;
                    txt.alignment = align;
                    txt.text = " ";
                    txt.supportRichText = false;
                    txt.raycastTarget = false;

                    items[i] = txt;
                }

                if (mask == null) {
                    mask = gameObject.GetComponent<RectMask2D>();
                    // RectMask2D clips items outside this rect, so only the line in view is
                    // visible.
                    if (mask == null) mask = gameObject.AddComponent<RectMask2D>();
                }
            }

            Text item = null;
            int sign = isUp ? -1 : 1;
            Vector2 size = parent.GetComponent<RectTransform>().sizeDelta;
            itemHeigh = size.y + lineInterval;
            for (int i = 0; i < items.Length; i++) {
                item = items[i];
                var rt = item.transform.GetComponent<RectTransform>();
                rt.sizeDelta = size;
                // Positions are reset only when no roll is under way, so a new text mid-roll keeps
                // the motion smooth.
                if(!changeing) item.rectTransform.anchoredPosition = new Vector3( 0, sign * i * itemHeigh, 0);

                item.color = color;
                // With skipOnceRoll, the first item shows the target at once and the loop ends
                // there.
                if (skipOnceRoll) {
                    item.text = destString;
                    return;
                }
            }
        }

        private void Prepare() {
            // An empty or null value leaves the current display as it is; a roll under way stops at
            // its next line.
            if (string.IsNullOrEmpty(destString)) { nextChars = null; return; }

            this.nextChars = destString.ToCharArray();
            if (nextChars == null) return;

            PrepareTextItems(2, this.transform);
            if (skipOnceRoll) return;
            if (this.nextWordsCtlData == null || this.nextWordsCtlData.Length < this.nextChars.Length) this.nextWordsCtlData = new int[this.nextChars.Length];

            int i = 0;
            for (; i < destString.Length; i++) {
                char c = destString[i];
                int idx,typeold, newtype;
                // Kind: digits are 0, codes above 255 are 3, upper case is 2, anything else is 1;
                // e.g. "A5" starts as "A0".
                if (char.IsNumber(c)) newtype = 0;
                else
                if (c > 255) newtype = 3;
                else
                    newtype = char.IsUpper(c) ? 2 : 1;

                idx = nextWordsCtlData[i] >> 8;
                typeold = (nextWordsCtlData[i] & 255)>>4;
                // A stored index is kept only when the kind is unchanged and the index is inside
                // the table; the pass count always restarts at 0.
                if (typeold != newtype || idx >= lettersByType[newtype].Length) {
                    idx = 0;
                }
                
                nextWordsCtlData[i] = idx << 8 | (newtype<<4 | 0);
                nextChars[i] = lettersByType[newtype][idx];
            }
            changeing = true;
        }

        private void Replace(Text item) {
            if (nextChars == null) return;

            for(int i=0; i<destString.Length; i ++) {
                char dc = destString[i];
                // Characters already at their target are left alone.
                if (dc == nextChars[i]) continue;
                int idx, passCount,typeold;
                idx = nextWordsCtlData[i] >> 8;
                typeold = (nextWordsCtlData[i] & 255) >> 4;
                passCount = nextWordsCtlData[i] & 15;
                char[] typeChars = lettersByType[typeold];

                // A character found in its table stops at its first match. One not in the table,
                // e.g. 'z' in the lower-case table, runs 'a' to 'i', restarts once from 'a' with
                // pass count 1, runs to 'i' again and then jumps to 'z'.
                if (idx < typeChars.Length) 
                    nextChars[i] = typeChars[idx++];
                else {
                    if (passCount > 0)
                        nextChars[i] = dc;
                    else { passCount ++; idx = 0;nextChars[i] = typeChars[idx++]; }
                }
                nextWordsCtlData[i] = idx << 8 | (typeold << 4 | passCount);
            }
            item.text = new String(nextChars);
            // Once a frame equals the target, nextChars is cleared, so Update stops after this
            // item reaches the front.
            if (item.text == destString){
                nextChars = null;//回收
            }
        }
    }
}
