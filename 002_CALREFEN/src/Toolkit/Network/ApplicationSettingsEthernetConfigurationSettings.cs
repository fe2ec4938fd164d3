/*
 * Supplies the Ethernet link name by reading one application setting once, in the constructor, and
 * exposing it through a read-only property from then on.
 */
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Network
{
    public class ApplicationSettingsEthernetConfigurationSettings : IEthernetConfigurationSettings
    {
        private const string LinkNameApplicationSetting = "EthernetConfiguration_LinkName";

        public ApplicationSettingsEthernetConfigurationSettings()
        {
            LinkName = ApplicationSettings.GetAppSetting(LinkNameApplicationSetting);
        }

        public string LinkName { get; }
    }
}
