/*
 * Reads one value from an ini-style text file, which is read again on each call and scanned line
 * by line while the latest [section] header is remembered.
 */
using System;
using System.IO;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Reads values from an .ini style file such as an Internet Explorer .url file.
    /// </summary>
    public class IniFile
    {
        string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string IniReadValue(string section, string key)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            // A missing section or key gives an empty string, not null.
            return "";
        }
    }
}
