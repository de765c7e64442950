using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DataNirvana
{
    /// <summary>
    /// The word handling and weights of the offline search.
    /// </summary>
    public static class SearchHelper
    {
        public static int SearchExactPhraseBonus = 100;
        public static int SearchAllTokensBonus = 50;

        static readonly HashSet<string> StopWords = new HashSet<string>
        {
            "a", "an", "and", "are", "as", "at", "be", "by", "for", "from", "in", "is", "it", "of", "on", "or", "that", "the", "to", "with"
        };

        static readonly string[] Suffixes = { "ing", "ed", "es", "s" };

        /// <summary>
        /// Reduces the text to its search tokens, separated by single spaces: the joiner (as in
        /// "clean+water") separates words too, punctuation can be dropped, stop words removed and
        /// each word cut to its stem. When nothing would remain, the lower-cased text is returned.
        /// </summary>
        public static string StemSearchString(string text, string joiner, bool removePunctuation, bool removeStopWords, bool stemWords)
        {
            string lower = (text ?? "").ToLower();
            if (!String.IsNullOrEmpty(joiner))
            {
                lower = lower.Replace(joiner, " ");
            }
            if (removePunctuation)
            {
                lower = new string(lower.Select(c => Char.IsLetterOrDigit(c) ? c : ' ').ToArray());
            }
            List<string> tokens = new List<string>();
            foreach (string word in lower.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (removeStopWords && StopWords.Contains(word))
                {
                    continue;
                }
                tokens.Add(stemWords ? Stem(word) : word);
            }
            return tokens.Count > 0 ? String.Join(" ", tokens) : (text ?? "").Trim().ToLower();
        }

        static string Stem(string word)
        {
            foreach (string suffix in Suffixes)
            {
                if (word.EndsWith(suffix) && word.Length - suffix.Length >= 3)
                {
                    return word.Substring(0, word.Length - suffix.Length);
                }
            }
            return word;
        }

        /// <summary>
        /// About 200 characters of the text around the first place it holds the search text, or
        /// else the stemmed tokens, with "..." where the text was cut.
        /// </summary>
        public static string ExtractTextSnippet(string text, string searchText, Regex allTokens)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }
            int index = String.IsNullOrEmpty(searchText) ? -1 : text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
            if (index < 0 && allTokens != null)
            {
                Match m = allTokens.Match(text.ToLower());
                index = m.Success ? m.Index : 0;
            }
            int start = Math.Max(0, index - 60);
            int end = Math.Min(text.Length, start + 200);
            StringBuilder snippet = new StringBuilder();
            if (start > 0)
            {
                snippet.Append("...");
            }
            snippet.Append(text.Substring(start, end - start).Trim());
            if (end < text.Length)
            {
                snippet.Append("...");
            }
            return snippet.ToString();
        }
    }
}
