/*
 * Finds and masks dictionary words in text. LoadDictionary lower-cases the ASCII letters of each
 * word and files it in a 65536-slot table under its first char. Both queries copy the text into
 * tempConvert, with ASCII letters lower-cased and whitespace set to '\0', and into output
 * unchanged. At each position they try the words filed under that char, and IsMatch lets
 * whitespace appear between a word's letters. The buffers belong to the instance and grow to the
 * longest text seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreFoundation.Utilities
{

	public class SensitiveWordFilter
	{
		private char[] tempConvert = new char[0];
		private char[] output = new char[0];
		private List<string> illegalWords = new List<string>();

		private List<string>[] memoryLexicon;
		private char replaceChar = '*';

		public void LoadDictionary(string[] words, char replace, bool process = true)
		{
			this.replaceChar = replace;
			// The table is built once; later calls only change the mask char.
			if (null != this.memoryLexicon)
				return;
			if (null == words)
				return;
			// Words are lower-cased like the text (ASCII letters only), into a new array so the
			// caller's stays as it is.
			words = words.Select(w => new string(w.Select(c => c >= 'A' && c <= 'Z' ? char.ToLower(c) : c).ToArray())).ToArray();
			if (process)
			{
				// Descending order puts a longer word ahead of its own prefix in its bucket, for
				// example "abc" before "ab", so the first match that ReplaceSensitiveWord takes is
				// the longer one.
				Array.Sort(words);
				Array.Reverse(words);
			}
			// One slot per char code, U+FFFF included.
			this.memoryLexicon = new List<string>[65536];
			foreach (var word in words)
			{
				if (word.Length <= 0)
					continue;
				// Each list holds only words starting with that char, so IsMatch can begin
				// comparing from the word's second char.
				var list = this.memoryLexicon[word[0]];
				if (null == list)
				{
					list = new List<string>();
					this.memoryLexicon[word[0]] = list;
				}
				list.Add(word);
			}
		}

		public bool HasSensitiveWord(string sourctText)
		{
			if (string.IsNullOrEmpty(sourctText) || null == this.memoryLexicon)
				return false;
			// Matching runs on the lower-cased copy, so "BAD" in the text hits the word "bad".
			var convertLen = this.ConvertContent(sourctText, ref this.tempConvert, ref this.output);
			for (int i = 0; i < convertLen; i++)
			{
				var list = this.memoryLexicon[this.tempConvert[i]];
				if (null != list)
				{
					for (int j = 0; j < list.Count; j++)
					{
						var item = list[j];
						int offset = 0;
						if (this.IsMatch(this.tempConvert, convertLen, i, item, ref offset))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public string ReplaceSensitiveWord(string sourctText)
		{
			if (string.IsNullOrEmpty(sourctText) || null == this.memoryLexicon)
			{
				return sourctText;
			}
			var convertLen = this.ConvertContent(sourctText, ref this.tempConvert, ref this.output);
			for (int i = 0; i < convertLen; i++)
			{
				var list = this.memoryLexicon[this.tempConvert[i]];
				if (null != list)
				{
					for (int j = 0; j < list.Count; j++)
					{
						var item = list[j];
						int offset = 0;
						if (this.IsMatch(this.tempConvert, convertLen, i, item, ref offset))
						{
							this.ReplaceChar(this.output, i, offset);
							// Resumes right after the masked span once the loop increments; a
							// match at 3 with offset 4 continues at 7.
							i += offset - 1;
							break;
						}
					}
				}
			}
			return new string(this.output, 0, convertLen);
		}

		private bool IsMatch(char[] src, int srcLen, int begin, string dst, ref int offset)
		{
			// This early test counts only the word's length; extra length from skipped whitespace
			// is caught by the index test inside the loop.
			if (begin + dst.Length > srcLen)
			{
				return false;
			}
			var skipped = 0;
			// Whitespace is turned into '\0' by ConvertContent, so those chars are skipped and
			// counted in skipped, making the masked span include inner spaces.
			var blank = '\0';
			for (int i = 1; i < dst.Length; i++)
			{
				var index = begin + i + skipped;
				if (index >= srcLen)
				{
					return false;
				}
				var chr = src[index];
				if (chr == blank)
				{
					++skipped;
					// Stepping i back retries the same word char at the next text position. For "b
					// a d" against "bad", both spaces are skipped and the offset is 3 + 2 = 5, so
					// the whole span is masked.
					--i;
				}
				else
				{
					if (chr != dst[i])
					{
						return false;
					}
				}
			}
			offset = dst.Length + skipped;
			return true;
		}

		private void ReplaceChar(char[] src, int begin, int len)
		{
			for (int i = 0; i < len; i++)
			{
				src[begin + i] = this.replaceChar;
			}
		}

		private int ConvertContent(string str, ref char[] convert, ref char[] output)
		{
			// Both buffers only grow, so after a longer earlier text they hold stale chars past
			// str.Length; callers use the returned length as the bound.
			if (convert.Length < str.Length)
			{
				convert = new char[str.Length];
				output = new char[str.Length];
			}
			for (int i = 0; i < str.Length; i++)
			{
				var ch = str[i];
				output[i] = ch;
				if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
				{
					convert[i] = Char.ToLower(ch);
				}
				else
				{
					convert[i] = ch;
				}
				if (Char.IsWhiteSpace(ch))
				{
					// Whitespace becomes '\0' after the lower-casing step, which is the value
					// IsMatch skips.
					convert[i] = '\0';
				}
			}
			return str.Length;
		}
	}
}
