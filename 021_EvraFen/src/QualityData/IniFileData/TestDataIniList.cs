/*
 * List of INI test entries that refuses two entries with the same section number.
 */
namespace EvraFen.QualityData.IniFileData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class TestDataIniList : List<TestDataIni>
    {
        /// <summary>
        /// Hides List.Add instead of overriding it, so AddRange or calls through a
        /// List&lt;TestDataIni&gt; reference skip the duplicate check.
        /// </summary>
        public new void Add(TestDataIni section)
        {
            if (GetSectionById(section.IniSection) != null)
            {
                throw new ArgumentException($"Section with ID {section.IniSection} already added. Duplicate entries not allowed!");
            }
            base.Add(section);
        }

        public ITestData GetSectionById(int id)
        {
            return this.FirstOrDefault(s => s.IniSection == id);
        }
    }
}
