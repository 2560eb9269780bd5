using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZalriNix
{
    /// <summary>
    /// A comma delimited list of file name wildcards, for example "*.tmp,*.bak,~*.*". '*' stands for
    /// any run of characters and '?' for one character; case is ignored and spaces are part of a
    /// pattern. As with the framework's own wildcards, a pattern ending in ".*" also matches the name
    /// without an extension, so "*.*" matches every name.
    /// </summary>
    public class FilePattern
    {
        private string mPatterns;
        private List<Regex> mRegexes = new List<Regex>();

        public FilePattern(string commaDelimitedPatterns)
        {
            mPatterns = commaDelimitedPatterns;

            foreach (string pattern in commaDelimitedPatterns.Split(','))
            {
                // Empty entries, such as the one after a trailing comma, match nothing.
                if (pattern.Length > 0)
                {
                    mRegexes.Add(new Regex(WildcardToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                }
            }
        }

        /// <summary>
        /// True when the file name matches any one of the patterns.
        /// </summary>
        public bool IsFilePatternMatch(string fileName)
        {
            foreach (Regex regex in mRegexes)
            {
                if (regex.IsMatch(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The pattern text exactly as it was given; it is what gets saved and shown.
        /// </summary>
        public override string ToString()
        {
            return mPatterns;
        }

        private static string WildcardToRegex(string pattern)
        {
            string extension = "";
            if (pattern.EndsWith(".*"))
            {
                pattern = pattern.Substring(0, pattern.Length - 2);
                extension = @"(\..*)?";
            }
            return "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + extension + "$";
        }
    }
}
