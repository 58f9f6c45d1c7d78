using System;
using System.Globalization;

namespace DlnaApplication.Toolkit.Util
{
    /// <summary>
    /// Index letter of a word, for the jump lists of the media pages.
    /// </summary>
    public static class WordUtil
    {
        // The first character, in pinyin order, of the Chinese characters read with each initial
        private static readonly string[] pinyinStarts = { "阿", "八", "嚓", "哒", "妸", "发", "旮", "哈", "讥", "咔", "垃", "痳", "拏", "噢", "妑", "七", "呥", "扨", "它", "穵", "夕", "丫", "帀" };
        private const string pinyinInitials = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// Returns the first letter of the word; for a Chinese character, the initial of its pinyin,
        /// found by comparing in the current culture's sort order (zh-CN sorts by pinyin).
        /// </summary>
        public static string GetWordIndex(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return " ";
            }

            string first = word.Substring(0, 1);
            if (first[0] < 0x4e00 || first[0] > 0x9fa5)
            {
                return first;
            }

            string index = first;
            for (int i = 0; i < pinyinStarts.Length; i++)
            {
                if (string.Compare(first, pinyinStarts[i], CultureInfo.CurrentCulture, CompareOptions.None) < 0)
                {
                    break;
                }
                index = pinyinInitials.Substring(i, 1);
            }
            return index;
        }
    }
}
