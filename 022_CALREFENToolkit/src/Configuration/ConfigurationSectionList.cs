/*
 * A serializable list of configuration sections whose string indexer returns the first section
 * with that name, or null.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Configuration
{
    [CollectionDataContract]
    public class ConfigurationSectionList : System.Collections.Generic.List<ConfigurationSection>
    {
        public ConfigurationSection this[string sectionName] => this.FirstOrDefault(s=>s.SectionName == sectionName);
    }
}
