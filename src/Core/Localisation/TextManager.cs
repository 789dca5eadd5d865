/*
 * Get loads the table the first time it is called. Load always creates the dictionary before it
 * checks the file, so a missing file leaves the table empty. Every key then comes back as itself,
 * and the file is not looked for again.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Core.Localisation
{
    /// <summary>
    /// The game's texts, read once from src/Resources/strings.txt beside the game's assembly
    /// (key=value per line, lines starting with # ignored). A missing key reads as itself.
    /// </summary>
    public static class TextManager
    {
        /// <summary>
        /// Null only until the first Get; after that it is never null again.
        /// </summary>
        private static Dictionary<string, string> s_strings;

        public static string Get(string key)
        {
            if (s_strings == null)
            {
                Load();
            }

            string text;
            // A null key returns null without a lookup, since TryGetValue throws on a null key.
            if (key != null && s_strings.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        private static void Load()
        {
            s_strings = new Dictionary<string, string>();
            string path = Path.Combine(AppContext.BaseDirectory, "src", "Resources", "strings.txt");
            if (!File.Exists(path))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                // The "#" test runs on the untrimmed line, so " #x=y" is read as key "#x".
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int split = line.IndexOf('=');
                // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". split > 0
                // skips lines with no '=' or a leading '='. A repeated key keeps its last value.
                if (split > 0)
                {
                    s_strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }
    }
}
