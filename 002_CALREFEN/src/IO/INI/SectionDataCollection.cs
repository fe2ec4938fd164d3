using System;
using System.Collections;
using System.Collections.Generic;

namespace CALREFEN.IO.INI
{
    /// <summary>
    /// The sections of an INI file, in file order.
    /// </summary>
    public class SectionDataCollection : IEnumerable<SectionData>, ICloneable
    {
        private readonly List<SectionData> _sections = new List<SectionData>();

        /// <summary>
        /// The keys of a section, or null if the section is missing.
        /// </summary>
        public KeyDataCollection this[string sectionName] => GetSectionData(sectionName)?.Keys;

        /// <summary>
        /// Adds an empty section; returns false if the section is already there.
        /// </summary>
        public bool AddSection(string sectionName)
        {
            if (ContainsSection(sectionName))
                return false;
            _sections.Add(new SectionData(sectionName));
            return true;
        }

        public bool ContainsSection(string sectionName) => GetSectionData(sectionName) != null;

        public SectionData GetSectionData(string sectionName) => _sections.Find(s => s.SectionName == sectionName);

        public IEnumerator<SectionData> GetEnumerator() => _sections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public object Clone()
        {
            var clone = new SectionDataCollection();
            foreach (var section in _sections)
                clone._sections.Add(new SectionData(section) { SectionName = section.SectionName });
            return clone;
        }
    }
}
