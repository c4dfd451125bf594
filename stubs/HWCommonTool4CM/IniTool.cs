// Stand-in for the maker's library HWCommonTool4CM: INI files read and written in managed code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HWCommonTool.IniTool
{
    public static class IniTool
    {
        /// <summary>
        /// The value of key in section, or "" when the file, the section or the key is absent.
        /// Section and key names are matched without regard to case, as Windows does.
        /// </summary>
        public static string GetPrivateProfileString(string section, string key, string path)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            List<string> lines = File.ReadAllLines(path).ToList();
            int index = FindKey(lines, section, key);
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Creates the file, the section or the key when missing, else replaces the key's value.
        /// </summary>
        public static void WritePrivateProfileString(string section, string key, string value, string path)
        {
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string entry = key + "=" + value;
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                lines[index] = entry;
            }
            else
            {
                // Inserted after the section's last line, or with a new section at the end.
                int end = FindSection(lines, section) + 1;
                if (end == 0)
                {
                    lines.Add("[" + section + "]");
                    end = lines.Count;
                }
                while (end < lines.Count && !IsSection(lines[end]))
                {
                    end++;
                }
                lines.Insert(end, entry);
            }
            File.WriteAllLines(path, lines);
        }

        private static bool IsSection(string line)
        {
            string text = line.Trim();
            return text.StartsWith("[") && text.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => IsSection(l) && string.Equals(l.Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int sectionIndex = FindSection(lines, section);
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < lines.Count && !IsSection(lines[i]); i++)
            {
                int equal = lines[i].IndexOf('=');
                if (equal > 0 && string.Equals(lines[i].Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
