// Stand-in for the LanguageDetection library's LanguageDetector (NuGet package "LanguageDetection",
// not served here). The library detects by n-gram profiles; this stand-in tells the languages the
// viewer asks for apart by the script of the letters only: "jpn" for kana, "zho" for Han ideographs
// without kana, "ukr" for Cyrillic, "eng" for Latin. Detect returns the ISO 639-3 code of the most
// frequent script among the added languages, or null when the text has no letter of those.
using System.Collections.Generic;
using System.Linq;

namespace LanguageDetection
{
    public class LanguageDetector
    {
        private readonly HashSet<string> languages = new HashSet<string>();

        public void AddLanguages(params string[] languageCodes)
        {
            foreach (var code in languageCodes)
            {
                languages.Add(code);
            }
        }

        public string Detect(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var counts = new Dictionary<string, int>();
            var hasKana = text.Any(c => (c >= '\u3040' && c <= '\u30FF') || (c >= '\u31F0' && c <= '\u31FF'));
            foreach (var c in text.Where(char.IsLetter))
            {
                var language = LanguageOf(c, hasKana);
                if (language != null && languages.Contains(language))
                {
                    counts[language] = counts.TryGetValue(language, out var count) ? count + 1 : 1;
                }
            }

            return counts.Count == 0 ? null : counts.OrderByDescending(x => x.Value).First().Key;
        }

        private static string LanguageOf(char c, bool hasKana)
        {
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '\u00C0' && c <= '\u024F'))
            {
                return "eng";
            }
            if (c >= '\u0400' && c <= '\u04FF')
            {
                return "ukr";
            }
            if ((c >= '\u3040' && c <= '\u30FF') || (c >= '\u31F0' && c <= '\u31FF'))
            {
                return "jpn";
            }
            if (c >= '\u4E00' && c <= '\u9FFF')
            {
                return hasKana ? "jpn" : "zho";
            }
            return null;
        }
    }
}
