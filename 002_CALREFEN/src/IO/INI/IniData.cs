namespace CALREFEN.IO.INI
{
    /// <summary>
    /// The contents of an INI file, as read and written by <see cref="FileIniDataParser"/>.
    /// </summary>
    public class IniData
    {
        public IniData()
        {
            Sections = new SectionDataCollection();
        }

        /// <summary>
        /// The keys of a section, e.g. data["Section"]["Key"]. A missing section yields a fresh
        /// empty collection that is not stored.
        /// </summary>
        public KeyDataCollection this[string sectionName] => Sections[sectionName] ?? new KeyDataCollection();

        public SectionDataCollection Sections { get; set; }
    }
}
