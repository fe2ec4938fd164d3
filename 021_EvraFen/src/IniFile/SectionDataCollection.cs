using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.IniFile
{
    /// <summary>
    /// The sections of an ini file, in the order they were added.
    /// </summary>
    public class SectionDataCollection : ICloneable, IEnumerable<SectionData>
    {
        private readonly List<SectionData> _sections = new List<SectionData>();

        public SectionDataCollection()
        {
        }

        /// <summary>
        /// Creates a distinct copy of the given sections.
        /// </summary>
        public SectionDataCollection(SectionDataCollection ori)
        {
            _sections = ori._sections.Select(section => new SectionData(section)).ToList();
        }

        /// <summary>
        /// Gets the keys of a section, or null if there is no such section.
        /// </summary>
        public KeyDataCollection this[string sectionName]
        {
            get { return GetSectionData(sectionName)?.Keys; }
        }

        public bool ContainsSection(string sectionName)
        {
            return GetSectionData(sectionName) != null;
        }

        public SectionData GetSectionData(string sectionName)
        {
            return _sections.FirstOrDefault(section => section.SectionName == sectionName);
        }

        /// <summary>
        /// Adds the section if it is missing and the key to it.
        /// </summary>
        public void AddSection(string sectionName, KeyData keyData)
        {
            AddSection(sectionName, new List<KeyData> { keyData });
        }

        /// <summary>
        /// Adds the section if it is missing and the keys to it.
        /// </summary>
        public void AddSection(string sectionName, List<KeyData> keyData)
        {
            SectionData section = GetSectionData(sectionName);
            if (section == null)
            {
                section = new SectionData(sectionName);
                _sections.Add(section);
            }

            foreach (KeyData key in keyData)
            {
                section.Keys.AddKey(key);
            }
        }

        public object Clone()
        {
            return new SectionDataCollection(this);
        }

        public IEnumerator<SectionData> GetEnumerator()
        {
            return _sections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
