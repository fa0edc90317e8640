using System;
using System.Collections.Generic;
using System.IO;

namespace Core
{
    /// <summary>
    /// Reads and writes the [Section] Key=Value lines of an ini file, such as c4Install.ini.
    /// Section and key names are compared without regard to case.
    /// </summary>
    public class INIFile
    {
        private readonly string _path;

        /// <summary>
        /// Throws FileNotFoundException when the file is missing.
        /// </summary>
        public INIFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("ini file not found", path);
            }
            _path = path;
        }

        public bool DoesParameterExist(string section, string key)
        {
            return ReadParameter(section, key) != null;
        }

        /// <summary>
        /// The value of the key in the section, or null when there is none.
        /// </summary>
        public string ReadParameter(string section, string key)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (current != null && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the key in the section, adding the key, or the section, when missing.
        /// </summary>
        public void WriteParameter(string section, string key, string value)
        {
            List<string> lines = new List<string>(File.ReadAllLines(_path));
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                        sectionEnd = i + 1;
                }
                else if (current != null && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(_path, lines);
                        return;
                    }
                    if (line.Length > 0)
                        sectionEnd = i + 1;
                }
            }
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(_path, lines);
        }
    }
}
