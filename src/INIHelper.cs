using System;
using System.IO;

namespace FirmwareUpdate
{
    /// <summary>
    /// Reads INI files in managed code: [section] lines and key=value lines below them.
    /// </summary>
    public static class INIHelper
    {
        /// <summary>
        /// The value of key in [section] of the file at path, or def where the file, the section
        /// or the key is missing. Names are matched without regard to case.
        /// </summary>
        public static string Read(string section, string key, string def, string path)
        {
            if (!File.Exists(path))
            {
                return def;
            }
            bool inSection = false;
            foreach (string text in File.ReadAllLines(path))
            {
                string line = text.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int index = line.IndexOf('=');
                    if (index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(index + 1).Trim();
                    }
                }
            }
            return def;
        }
    }
}
