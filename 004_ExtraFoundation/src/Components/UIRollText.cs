/*
 * Shows a string as a row of rolling character cells. Setting text grows a pool of UIRollWord
 * cells, one per character, and turns off any extra cells. It then lays the cells out inside a
 * RectMask2D and starts a roll from the first character that differs. Update steps the cells until
 * each one reports it is finished. Text that arrives mid-roll waits in nextdestString and is
 * applied once updatingCount reaches zero. The first assignment appears without rolling.
 */
using CoreFoundation.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation
{
	namespace Components
	{
		[AddComponentMenu("MelvaLio/Extra/UIRollText")]
		public class UIRollText : MonoBehaviour
		{
			//globals
			public float width = -1;
			public float lineInterval = 10;
			public TextAnchor align = TextAnchor.UpperLeft;
			public Font font;
			public Color color;
			public int fontSize;
			public bool skipOnceRoll = true;
			public float onceRollMs = 150;
			public bool isUp;
			/// <summary>
			/// Counts the cells still rolling. While it is above zero, new text is queued.
			/// </summary>
			private int updatingCount;

			private List<UIRollWord> texts = new List<UIRollWord>();
			private RectMask2D mask = null;

			public string text
			{
				get { return destString; }
				set
				{
					if (updatingCount > 0)
					{
						// Only the latest value is kept, because each new one overwrites the last.
						nextdestString = value;
						return;
					}

					// destString is null only before the first assignment.
					if (destString == null)
					{
						//set skipRoll in first call!
						skipOnceRoll = true;
					}
					destString = value;
					Prepare(skipOnceRoll);
					skipOnceRoll = false;	//next time is not first
				}
			}

			string destString;
			string nextdestString;

			//字符类型，0 123， 1 abc， 2 AB CD，3 汉字
			static public string[][] lettersByType = new string[][] {
				StringToArray("0123456789"),
				StringToArray("abcdefghi"),
				StringToArray("ABCDEFGHI"),
				StringToArray("真龙传奇装备武器"),
			};

			/// <summary>
			/// Splits a string into one-character strings, for example "012" becomes {"0","1","2"}.
			/// </summary>
			static public string[] StringToArray(string src)
			{
				string[] ret = new string[src.Length];
				for (int i = 0; i < src.Length; ++i)
					ret[i] = new string(src[i], 1);
				return ret;
			}
			public void Update()
			{
				if (updatingCount == 0)
				{
					if (nextdestString != null)
					{
						text = nextdestString;
						nextdestString = null;
					}
					return;
				}
					
				var dt = Time.deltaTime;
				for(int i=0; i<texts.Count; ++i)
				{
					// A true result from OnUpdate counts as that cell finishing its roll.
					if (texts[i].OnUpdate(dt))
						--updatingCount;
				}
			}

			public void ClearInEditor()
			{
				if (Application.isPlaying)
					return;

				for (int i = 0; i < texts.Count; i++)
				{
					texts[i].ClearInEditor();
				}
				texts.Clear();
			}

			private void Prepare(bool skipChange)
			{
				if (mask == null)
				{
					mask = gameObject.GetComponent<RectMask2D>();
					if (mask == null) mask = gameObject.AddComponent<RectMask2D>();
				}

				// The pool only grows. Cells beyond the string length are deactivated, not
				// removed.
				updatingCount = string.IsNullOrEmpty(destString)? 0 : destString.Length;
				while (texts.Count < updatingCount)
				{
					var t = new UIRollWord(2, transform, font, fontSize);
					texts.Add(t);
				}

				for (int i = texts.Count; i > updatingCount; --i)
				{
					texts[i - 1].SetActive(false);
				}
				for (int i = 0; i < updatingCount; ++i)
				{
					texts[i].SetActive(true);
				}

				PrepareChars(skipChange);
				// When skipping, cells are set directly, so nothing counts as rolling.
				updatingCount = skipChange? 0 : updatingCount;
			}

			int[] nextWordsCtlData;

			private void PrepareChars(bool skipChange)
			{
				if (string.IsNullOrEmpty(destString))
				{
					return;
				}

				if (nextWordsCtlData == null || nextWordsCtlData.Length < destString.Length)
					nextWordsCtlData = new int[destString.Length];

				// A negative width falls back to fontSize for each cell.
				width = width < 0 ? fontSize : width;

				RectTransform rt = transform.GetComponent<RectTransform>();
				float height = rt.rect.height;
				// Starts at the left edge, measured from the rect's centre. With UpperCenter, a
				// width of 200 and 4 cells of 20 give -100 + (200 - 80) / 2 = -40.
				float xpos = -rt.rect.width / 2;
				int xoff = 0;
				if (align == TextAnchor.UpperCenter)
				{
					xpos += (rt.rect.width - destString.Length * width) / 2;
				}
				else if (align == TextAnchor.UpperRight)
				{
					// Starts at the right edge. With xoff = -Length, cell i sits at right -
					// (Length - i) * width, so the last cell ends flush at that edge.
					xpos = -xpos;
					xoff = -destString.Length;
				}

				char ch;
				int type;
				// One line pitch covered in onceRollMs, in units per second. A height of 30, an
				// interval of 10 and 150 ms give 1000 * 40 / 150 ≈ 267.
				var rollSpeed = 1000 * (height + lineInterval) / onceRollMs;

				var contChg = false;
				for (int i = 0; i < destString.Length; i++)
				{
					 ch = destString[i];

					//字符类型，0 123， 1 abc， 2 AB CD，3 汉字
					if (char.IsNumber(ch)) type = 0;
					else if(ch > 255) type = 3;
					else type = char.IsUpper(ch) ? 2 : 1;

					//字符不变化
					if(!contChg)
					{
						//位置不变
						if (ch == texts[i].destChar)
						{
							// Only the unchanged leading characters are repositioned and left out
							// of the roll. After the first difference, every later cell rolls,
							// even if its character is the same.
							--updatingCount;
							texts[i].updateOff(isUp, xpos + (xoff + i) * width, width, height, lineInterval, color);
							continue;
						}
						//从这个开始改变了
						else
						{
							contChg = true;
						}
					}
						
					// The letter set follows the type chosen above: 0 for a digit, 3 above code
					// 255, 2 for uppercase, otherwise 1.
					texts[i].Prepare(
						lettersByType[type],
						destString[i],
						isUp,
						rollSpeed,
						xpos + (xoff + i) * width,
						width,
						height,
						lineInterval,
						color,
						skipChange
						);
				}
			}

			
		}
	}
}
