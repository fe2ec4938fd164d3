/*
 * Parses an INI file line by line into IniData and writes it back in the same layout, UTF-8 unless
 * another encoding is given. Comment lines gather in a list until the next section header or key
 * takes them, and each key goes into the most recent section. SaveFile writes each section's
 * comments and header, then each key's comments and key=value, with a blank line after every
 * section.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CALREFEN.IO.INI
{
    /// <summary>
    /// Reads and writes INI files: "[Section]" lines, "key=value" lines and comment lines starting
    /// with ';' or '#', which belong to the section or key that follows them. A file that does not
    /// exist yet reads as empty, so the first values written to a new file are kept.
    /// </summary>
    public class FileIniDataParser
    {
        public IniData LoadFile(string fileName)
        {
            return LoadFile(fileName, Encoding.UTF8);
        }

        public IniData LoadFile(string fileName, Encoding fileEncoding)
        {
            var data = new IniData();
            var comments = new List<string>();
            SectionData section = null;
            int lineNumber = 0;
            if (!File.Exists(fileName))
                return data;

            foreach (string rawLine in File.ReadAllLines(fileName, fileEncoding))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0)
                    continue;

                // The marker is stripped and SaveFile writes ';' back, so a '#' comment is saved
                // as a ';' comment.
                if (line[0] == ';' || line[0] == '#')
                {
                    comments.Add(line.Substring(1));
                }
                else if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header adds no section; GetSectionData returns the first one, so
                    // the keys of both headers merge into it.
                    data.Sections.AddSection(name);
                    section = data.Sections.GetSectionData(name);
                    section.Comments.AddRange(comments);
                    comments.Clear();
                }
                else
                {
                    int separator = line.IndexOf('=');
                    // Rejects a line without '=', one starting with '=' (empty key), and any key
                    // before the first section header; lineNumber is 1-based and counts blank
                    // lines.
                    if (separator <= 0 || section == null)
                        throw new ParsingException($"Invalid line {lineNumber} in '{fileName}': {rawLine}");

                    // Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c".
                    var key = new KeyData(line.Substring(0, separator).Trim())
                    {
                        Value = line.Substring(separator + 1).Trim(),
                        Comments = comments
                    };
                    // A key repeated within a section replaces the earlier one, so the last value
                    // wins.
                    section.Keys.SetKeyData(key);
                    comments.Clear();
                }
            }

            // Comments after the last key or header are not kept.
            return data;
        }

        public void SaveFile(string fileName, IniData data)
        {
            SaveFile(fileName, data, Encoding.UTF8);
        }

        public void SaveFile(string fileName, IniData data, Encoding fileEncoding)
        {
            var text = new StringBuilder();
            foreach (var section in data.Sections)
            {
                foreach (var comment in section.Comments)
                    text.AppendLine(";" + comment);
                text.AppendLine("[" + section.SectionName + "]");
                foreach (var key in section.Keys)
                {
                    foreach (var comment in key.Comments)
                        text.AppendLine(";" + comment);
                    text.AppendLine(key.KeyName + "=" + key.Value);
                }
                text.AppendLine();
            }

            // Overwrites an existing file completely.
            File.WriteAllText(fileName, text.ToString(), fileEncoding);
        }
    }
}
