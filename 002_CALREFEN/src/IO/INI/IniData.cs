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
        /// The keys of a section, e.g. data["Section"]["Key"]. A missing section is added, so keys
        /// set through it are written.
        /// </summary>
        public KeyDataCollection this[string sectionName]
        {
            get
            {
                Sections.AddSection(sectionName);
                return Sections[sectionName];
            }
        }

        public SectionDataCollection Sections { get; set; }
    }
}
