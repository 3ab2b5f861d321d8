using System;
using System.Collections.Generic;
using System.IO;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Reads an ini file: "[Section]" lines open a section, "Key=Value" lines set a key in it,
    /// lines starting with ';' or '#' are comments. Section and key names are matched ignoring
    /// case, and a key given twice keeps its first value. The file is read once, in the
    /// constructor, which throws when it cannot be read.
    /// </summary>
    public class IniFile
    {
        private Dictionary<string, Dictionary<string, string>> sections_ =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections_.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections_[name] = section;
                    }
                    continue;
                }

                // Lines outside a section and lines without '=' are ignored.
                int pos = line.IndexOf('=');
                if (section == null || pos <= 0)
                {
                    continue;
                }

                string key = line.Substring(0, pos).Trim();
                string value = line.Substring(pos + 1).Trim();
                if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1, value.Length - 2);
                }

                if (!section.ContainsKey(key))
                {
                    section[key] = value;
                }
            }
        }

        public bool KeyExists(string key, string section)
        {
            Dictionary<string, string> keys;
            return sections_.TryGetValue(section, out keys) && keys.ContainsKey(key);
        }

        /// <summary>
        /// The value of the key, or "" when the section or the key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections_.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
            {
                return value;
            }

            return "";
        }
    }
}
