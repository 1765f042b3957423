using System;
using System.Text;
using System.Text.RegularExpressions;

namespace CoreFoundation.Helpers
{
    /// <summary>
    /// 字符串辅助（I开头的比较忽略大小写，也可作为扩展方法使用）
    /// </summary>
    public static class StringHelper
    {
        private static Regex urlRegex = new Regex(@"^[A-Za-z][A-Za-z0-9+.\-:]*://");

        /// <summary>
        /// Ordinal, case-sensitive prefix test; false when either string is null.
        /// </summary>
        public static bool StartsWith(string str, string value)
        {
            return str != null && value != null && str.StartsWith(value, StringComparison.Ordinal);
        }

        public static bool IEquals(this string str, string value)
        {
            return string.Equals(str, value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IStartsWith(this string str, string value)
        {
            return str != null && value != null && str.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IEndsWith(this string str, string value)
        {
            return str != null && value != null && str.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A hash that ignores case, so strings that IEquals each other hash alike.
        /// </summary>
        public static int LowerHashCode(this string str)
        {
            return str == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(str);
        }

        /// <summary>
        /// 换行统一为"\n"
        /// </summary>
        public static string AdjustWrap(string str)
        {
            return str == null ? null : str.Replace("\r\n", "\n");
        }

        /// <summary>
        /// Removes the encoding's byte order mark from the start of the text.
        /// </summary>
        public static string TrimBom(string str, Encoding encoding)
        {
            if (string.IsNullOrEmpty(str) || encoding == null)
            {
                return str;
            }

            string bom = encoding.GetString(encoding.GetPreamble());
            if (bom.Length > 0 && str.StartsWith(bom, StringComparison.Ordinal))
            {
                return str.Substring(bom.Length);
            }

            return str;
        }

        /// <summary>
        /// Whether the text starts with a scheme such as "http://", "file://" or "jar:file://".
        /// </summary>
        public static bool CheckIsUrl(string str)
        {
            return !string.IsNullOrEmpty(str) && urlRegex.IsMatch(str);
        }
    }
}
