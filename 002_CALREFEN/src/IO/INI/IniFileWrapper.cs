/*
 * Implements IIniFileWrapper over FileIniDataParser. The file is parsed on first use of Data and
 * then cached, reads fall back to the caller's default, and each write changes the parsed data and
 * saves the whole file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALREFEN.IO.INI
{
    public class IniFileWrapper : CALREFEN.Common.IIniFileWrapper
    {
        private IniData _data;

        public string FileName { get; }

        public IniFileWrapper(string fileName)
        {
            FileName = fileName;
        }

        public string GetIniValue(string section, string key, string sDefault)
        {
            // A missing section short-circuits before Data[section] is indexed, and a missing key
            // also returns sDefault.
            if (!Data.Sections.ContainsSection(section) || !Data[section].ContainsKey(key))
                return sDefault;

            return Data[section][key];
        }
        
        public bool WriteIniValue(string section, string key, string value)
        {
            return WriteIniValue(section, key, value, Encoding.ASCII);
        }
        
        public bool WriteIniValue(string section, string key, string value, Encoding fileEncoding)
        {
            // Data is read once into a local because, while loading fails, every Data access
            // returns a new uncached IniData. The section and key added below must land in the
            // same object that is saved.
            var data = Data;
            if (!data.Sections.ContainsSection(section))
                data.Sections.AddSection(section);

            data[section].SetKeyData(new KeyData(key) { Value = value });
            
            try
            {
                new FileIniDataParser().SaveFile(FileName, data, fileEncoding);
                return true;
            }
            catch
            {
                // Any error while saving is reported as false. If the file had been loaded, the
                // cached data already holds the new value.
                return false;
            }
        }

        public List<string> GetSections()
        {
            return Data.Sections.Select(x => x.SectionName).ToList();
        }

        public List<string> GetKeys(string section)
        {
            return Data.Sections.ContainsSection(section)
                ? Data[section].Select(x => x.KeyName).ToList()
                : new List<string>();
        }

        private IniData Data
        {
            get
            {
                try
                {
                    // Nothing is cached when loading throws, so the next access tries to load
                    // again.
                    return _data ?? (_data = new FileIniDataParser().LoadFile(FileName));
                }
                catch
                {
                    return new IniData();
                }
            }
        }
    }
}
