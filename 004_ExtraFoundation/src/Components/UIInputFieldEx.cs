/*
 * An InputField whose characterLimit counts characters above code 127 as two units and others as
 * one, with 0 meaning no limit. Typed characters go through ValidateInput, which rejects any that
 * would exceed the remaining units. Text already stored is trimmed to fit when the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
	/// <summary>
	/// UGUI增强型输入框, 统一的处理字符长度, 即支持unicode又支持text(所有的符号和数字), for mono zh.
	/// 1）属性值characterLimit 类似于android的maxLength (汉字的长度为2)
	/// </summary>
	 [AddComponentMenu("MelvaLio/Extra/InputField Ex")]
	public class UIInputFieldEx : InputField
	{
		protected override void OnEnable()
		{
			// Trimmed before base.OnEnable so the field starts with text within the limit.
			m_Text = CheckText(m_Text);
			base.OnEnable();
			// Paired with the removal in OnDisable so repeated enables keep one subscription.
			onValidateInput += ValidateInput;
		}

		protected override void OnDisable()
		{
			onValidateInput -= ValidateInput;
			base.OnDisable();
		}

		private char ValidateInput(string text, int charIndex, char addedChar)
		{
			int len = GetSurplusLength(text);
			// With 1 unit left, 'a' leaves 0 and is kept while '中' leaves -1 and is rejected.
			if(addedChar > 127)
			{
				len -= 2;
			}else{
				len--;
			}
			if (len < 0)
			{
				// InputField discards a validated '\0', so the character is not inserted.
				return '\0';
			}
			return addedChar;
		}

		/// <summary>
		/// Remaining units: a limit of 10 with "ab中" leaves 10 - 1 - 1 - 2 = 6. A limit of 0 means
		/// no limit.
		/// </summary>
		private int GetSurplusLength(string text)
		{
			int len = this.characterLimit > 0 ? this.characterLimit : int.MaxValue;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] > 127)
				{
					len -= 2;
				}
				else{
					len--;
				}
			}
			return len;
		}

		private string CheckText(string text)
		{
			int len = this.characterLimit > 0 ? this.characterLimit : int.MaxValue;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] > 127)
				{
					len -= 2;
				}
				else{
					len--;
				}
				if (len < 0)
				{
					// Cuts before the first character that overflows: limit 3 and "a中b" give "a中".
					return text.Substring(0, i);
				}
			}
			return text;
		}
	}
}
