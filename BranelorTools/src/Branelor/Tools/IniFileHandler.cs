using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Branelor.Tools
{
    /// <summary>
    /// Reads and writes an ini file ("[Section]" lines followed by "key=value" lines).
    /// The file is read when the handler is created and written by Save.
    /// </summary>
    public class IniFileHandler
    {
        private readonly string fileName;
        private readonly bool autoSave;
        private readonly List<IniFileSection> sections = new List<IniFileSection>();

        /// <param name="fileName">The ini file; it need not exist yet.</param>
        /// <param name="autoSave">If true, every Set writes the file at once; otherwise Save does.</param>
        public IniFileHandler(string fileName, bool autoSave)
        {
            this.fileName = fileName;
            this.autoSave = autoSave;
            if (File.Exists(fileName))
            {
                Load();
            }
        }

        /// <summary>
        /// The section with the given name; an empty one is added if it does not exist.
        /// </summary>
        public IniFileSection this[string sectionName]
        {
            get
            {
                IniFileSection section = FindSection(sectionName);
                if (section == null)
                {
                    section = new IniFileSection(sectionName, this);
                    sections.Add(section);
                }

                return section;
            }
        }

        public bool HasSection(string sectionName)
        {
            return FindSection(sectionName) != null;
        }

        public void Save()
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            var text = new StringBuilder();
            foreach (IniFileSection section in sections)
            {
                text.Append('[').Append(section.Name).AppendLine("]");
                foreach (KeyValuePair<string, string> entry in section.Entries)
                {
                    text.Append(entry.Key).Append('=').AppendLine(entry.Value);
                }

                text.AppendLine();
            }

            File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
        }

        internal void OnValueSet()
        {
            if (autoSave)
            {
                Save();
            }
        }

        private IniFileSection FindSection(string sectionName)
        {
            return sections.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.OrdinalIgnoreCase));
        }

        private void Load()
        {
            IniFileSection section = null;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = this[line.Substring(1, line.Length - 2).Trim()];
                    continue;
                }

                int separator = line.IndexOf('=');
                if (section != null && separator > 0)
                {
                    section.Entries[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }
    }
}
