/*
 * Rolls one character slot, like a reel, through a list of letters until it lands on a target
 * character. The constructor builds a stack of text items under a parent, and updateOff sizes them
 * and spaces them one row apart. Prepare sets the letters, target, speed and direction, and either
 * snaps straight to the target or starts rolling. OnUpdate, called each frame, slides every item;
 * when the front item leaves its row, it moves to the back and FillNextChar refills it. Rolling
 * ends, and OnUpdate returns true for that one frame, the next time the front item leaves after
 * the target letter was filled in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    public class UIRollWord
    {
        /// <summary>
        /// Index in fillLetters of the letter last written into an item; FillNextChar advances it
        /// before each fill.
        /// </summary>
        private int currIdx = 0;
        public char destChar;
        /// <summary>
        /// Set the first time currIdx wraps past the end of fillLetters; a second wrap forces
        /// destChar in and stops the search.
        /// </summary>
        private bool onceBeyond = false;
        /// <summary>
        /// True while rolling; OnUpdate does nothing while it is false, and updateOff repositions
        /// items only while it is false.
        /// </summary>
        private bool changeing = false;
        /// <summary>
        /// Set once destChar has been written into an item; the next time the front item wraps,
        /// rolling stops.
        /// </summary>
        private bool charEmpty = false;
        private float moveSpeed = 1;
        /// <summary>
        /// 1 lays the items upward from 0 and scrolls them down; -1 lays them downward and scrolls
        /// them up.
        /// </summary>
        private int moveDir = 1;
        private float itemHeigh = 0;
        private float itemWidth = 0;
        private UIRollWordItem[] items = new UIRollWordItem[2];
        public string[] fillLetters = null;

        public UIRollWord(int subItemCount, Transform parent, Font font, int fontSize)
        {
            items = new UIRollWordItem[subItemCount];
            for(int i = 0;i<subItemCount;i++)
            {
                GameObject go = new GameObject("WordItem");
                go.transform.SetParent(parent);
                go.AddComponent<UIRollWordItem>();
                go.transform.localScale = new Vector3(1f,1f,1f);

                UIRollWordItem item = go.GetComponent<UIRollWordItem>();
                // itemHeigh is still 0 here, so all items start at y 0; updateOff later spreads
                // them one row apart.
                item.rectTransform.anchoredPosition = new Vector2(0, i * itemHeigh);
                item.font = font;
                item.fontSize = fontSize;
                item.alignment = TextAnchor.MiddleCenter;
                item.text = " ";
                item.supportRichText = false;
                item.raycastTarget = false;
                items[i] = item;
            }
        }

        public void SetActive(bool active)
        {
            for (int i = 0; i < items.Length; i++)
                items[i].gameObject.SetActive(active);
        }

        public void ClearInEditor()
        {
            foreach (var item in items)
                UnityEngine.Object.DestroyImmediate(item.gameObject);
        }

        /// <summary>
        /// Rows are heigh plus lineInterval apart; for example heigh 40, lineInterval 4 and isUp
        /// false give y 0, 44, 88, with x centred at xOffset + width / 2.
        /// </summary>
        public void updateOff(bool isUp,float xOffset,float width,float heigh,float lineInterval, Color color)
        {
            moveDir = isUp ? -1 : 1;
            itemHeigh = heigh + lineInterval;
            itemWidth = width;
            UIRollWordItem item = null;
            var xPos = xOffset + itemWidth / 2;
            for (int i = 0; i < items.Length; i++)
            {
                item = items[i];
                var rt = item.rectTransform;
                rt.sizeDelta = new Vector2(itemWidth, heigh);
                // While rolling, items keep their moving positions so a resize does not make them
                // jump.
                if(!changeing) rt.anchoredPosition = new Vector2(xPos, moveDir * i * itemHeigh);
                item.color = color;
            }
        }

        public void Prepare(string[] letters,char dest,bool isUp,float speed,float xOffset,float width,float heigh,float lineInterval, Color color,bool skipChange)
        {
            // Compares array references, so only a different array restarts the letter sequence at
            // index 0.
            if(fillLetters != letters)
            {
                currIdx = 0;
                fillLetters = letters;
            }

            destChar = dest;
            moveSpeed = speed;
            charEmpty = false;
            onceBeyond = false;
            updateOff( isUp,  xOffset,  width,  heigh,  lineInterval,  color);

            // A call while already rolling only retargets: the roll continues toward the new
            // destChar with its flags reset.
            if(!changeing)
            {
                if(skipChange)
                {
                    var tempItem = items[0];
                    // Replace swaps every occurrence of the current first character with destChar,
                    // not only position 0.
                    tempItem.text = tempItem.text.Replace(tempItem.text[0],destChar);
                    // fetch index
                    for(int i = 0; i < fillLetters.Length; i++)
                    {
                        // Syncs currIdx with the shown letter so a later roll continues from it;
                        // if nothing matches, currIdx keeps its value.
                        if(fillLetters[i][0] == destChar)
                        {   
                            currIdx = i;
                            break;
                        }
                    }

                    // Marks the target as reached without rolling; changeing stays false, so
                    // OnUpdate ignores this slot.
                    charEmpty = true; 
                }else
                {
                    changeing = true;
                }
            }
        }

        public bool OnUpdate(float deltaTime)
        {
            if (!changeing) return false;
            
            var dy = moveSpeed * deltaTime;

            var tempItem = items[0];
            var pos = tempItem.rectTransform.anchoredPosition;
            // Trial position for the front item only; it is applied by the move loop below, not
            // here.
            pos.y = (pos.y - moveDir * dy);

            // The front item has scrolled a full row past the origin: below -itemHeigh when moving
            // down, above itemHeigh when moving up.
            var result = moveDir > 0 ? pos.y < -itemHeigh : pos.y > itemHeigh;
            
            if (result)
            {
                // Rolling continues unless the target letter was already placed by an earlier
                // refill.
                changeing = !charEmpty;
                for (int i = 0; i < items.Length - 1; i++)
                {
                    // Shifts the array left so items[0] is always the front item; when stopping,
                    // each item also snaps to its row.
                    items[i] = items[i + 1];
                    if(!changeing) 
                    {
                        pos.y = i * moveDir * itemHeigh;
                        items[i].rectTransform.anchoredPosition = pos;
                    }
                }

                items[items.Length - 1] = tempItem;
                // With two items, the one holding destChar ends at index 0 at y 0, and the
                // recycled item sits one row away.
                if (!changeing)
                {
                    pos.y =(items.Length - 1) * moveDir * itemHeigh;
                    tempItem.rectTransform.anchoredPosition = pos;
                    return true;
                }
                else
                {
                    // Places the recycled item one row beyond the current last item, so the stack
                    // stays gapless, then gives it the next letter.
                    pos.y = items[items.Length - 2].rectTransform.anchoredPosition.y + moveDir * itemHeigh;
                    tempItem.rectTransform.anchoredPosition = pos;
                    FillNextChar(tempItem);
                }
            }
            
            // Moves every item, including the recycled one, by the same step; this also runs on
            // frames without a wrap.
            for (int i = 0; i < items.Length; i++)
            {
                tempItem = items[i];
                pos = tempItem.rectTransform.anchoredPosition;
                pos.y = (pos.y - moveDir * dy);
                tempItem.rectTransform.anchoredPosition = pos;
            }

            return false;
        }

        /// <summary>
        /// Example with letters A, B, C and currIdx 0: target C fills B, then C, and is reached;
        /// target Z fills B, C, wraps, then A, B, C, and on the second wrap writes Z into the
        /// item's text.
        /// </summary>
        private void FillNextChar(UIRollWordItem tempItem)
        {
            if (charEmpty) return;
            currIdx++;
            if(currIdx >= fillLetters.Length)
            {
                currIdx = 0;
                if (onceBeyond)
                {
                    tempItem.text = tempItem.text.Replace(tempItem.text[0],destChar);
                    charEmpty = true;
                    return;
                }

                onceBeyond = true;
            }

            var str = fillLetters[currIdx];
            tempItem.text = str;
            // Only the first character of each entry is compared with destChar.
            if (str[0] == destChar)
            {
                charEmpty = true;
            }
        }
    }
}
