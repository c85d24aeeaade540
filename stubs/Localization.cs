// Stand-in for the localization library: reads key=value lines from a UTF-8 file and answers
// with the text found there, else with the caller's fallback.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StudentLocalization
{
    public class Localization
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public Localization(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    texts[line.Substring(0, i).Trim()] = line.Substring(i + 1);
                }
            }
        }

        public string GetString(string key, string fallback)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : fallback;
        }
    }
}
