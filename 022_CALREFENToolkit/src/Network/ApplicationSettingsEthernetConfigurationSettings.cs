/*
 * Reads the Ethernet link name from one application setting and exposes it through
 * IEthernetConfigurationSettings.
 */
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Network
{
    public class ApplicationSettingsEthernetConfigurationSettings : IEthernetConfigurationSettings
    {
        private const string LinkNameApplicationSetting = "EthernetConfiguration_LinkName";

        public ApplicationSettingsEthernetConfigurationSettings()
        {
            LinkName = ApplicationSettings.GetAppSetting(LinkNameApplicationSetting, true);
        }

        /// <summary>
        /// Set once in the constructor, so a later change to the setting needs a new instance.
        /// </summary>
        public string LinkName { get; }
    }
}
