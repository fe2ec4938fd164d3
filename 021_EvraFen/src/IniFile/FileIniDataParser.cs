using System.Linq;

namespace EvraFen.IniFile
{
    /// <summary>
    /// Reads and writes <see cref="IniData"/> as an ini file; the ini-parser package does the file format.
    /// </summary>
    public class FileIniDataParser
    {
        /// <summary>
        /// Reads the sections and keys of an ini file.
        /// </summary>
        public IniData LoadFile(string fileName)
        {
            IniParser.Model.IniData parsedData = new IniParser.FileIniDataParser().ReadFile(fileName);
            IniData iniData = new IniData();
            foreach (IniParser.Model.SectionData section in parsedData.Sections)
            {
                iniData.Sections.AddSection(section.SectionName, section.Keys.Select(key => new KeyData(key.KeyName, key.Value)).ToList());
            }

            return iniData;
        }

        /// <summary>
        /// Writes the sections and keys to an ini file; a key without value is written empty.
        /// </summary>
        public void SaveFile(string fileName, IniData iniData)
        {
            IniParser.Model.IniData fileData = new IniParser.Model.IniData();
            foreach (SectionData section in iniData.Sections)
            {
                fileData.Sections.AddSection(section.SectionName);
                foreach (KeyData key in section.Keys)
                {
                    fileData.Sections[section.SectionName].AddKey(key.Name, key.Value ?? string.Empty);
                }
            }

            new IniParser.FileIniDataParser().WriteFile(fileName, fileData);
        }
    }
}
