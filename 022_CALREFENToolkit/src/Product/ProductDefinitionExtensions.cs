using CALREFEN.Common;
using CALREFEN.Driver.Data;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Product
{
    public static class ProductDefinitionExtensions
    {
        /// <summary>
        /// Gets all unit parameters that belong to active profiles of present equipment (in accordance to the loaded <see cref="GroupedEquipmentParameters"/>).
        /// <para> Note that this function also filters out some unit parameters that fall into some profiles that might seems as active, but they should not be. This is necessary workaround to clear some profiles by default, which should not be applied if there is no saved information related to the active profile in the loaded <see cref="GroupedEquipmentParameters"/>. </para>
        /// </summary>
        public static IList<UnitParameter> GetUnitParametersForActiveProfiles(this IProductDefinition m, GroupedEquipmentParameters group)
        {
            List<UnitParameter> result = new List<UnitParameter>();

            // With no definition the group's own unit parameters are returned unfiltered; with no
            // group the result is an empty list, never null.
            if (m is null || group is null)
                return group?.UnitParameters ?? result;

            // ToDictionary throws on duplicate device names, so each device may appear only once
            // in the saved configurations.
            Dictionary<string, string> selectedProfileByDevice = m.Current.ChannelsSetting.DeviceConfigurations?.ToDictionary(x => x.DeviceName, x => x.ActiveProfileName) ?? new Dictionary<string, string>();
            // A device counts as multi-profile only when its profiles differ in their sorted
            // source-name sets, e.g. profile A {x,y} and B {x,y,z} give two distinct keys;
            // profiles with identical sources collapse to one and the device is treated as
            // single-profile.
            List<string> devicesWithMultipleProfiles = group.AllUnitParameters.GroupBy(x => x.DeviceName).Where(x => x.GroupBy(y => y.DeviceProfile).Select(y => string.Join("6CA15D50DFA4149BD0CA67B041B0C30", y.Select(z => z.SourceName).OrderBy(z => z))).Distinct().Count() > 1).Select(x => x.Key).ToList();

            foreach (UnitParameter unitParameter in group.AllUnitParameters.Where(x => x.IsEnabled))
            {
                // Disabled parameters are already excluded, so only enabled ones reach these
                // branches.
                if (string.IsNullOrEmpty(unitParameter.ActiveDeviceProfile))
                    result.Add(unitParameter); // Safety measure, lack of active profile => lack of specific information.
                else if (devicesWithMultipleProfiles.Contains(unitParameter.DeviceName))
                {
                    // When the device has no saved entry, savedActiveProfileName stays null and
                    // only the active-profile fallback below can match.
                    selectedProfileByDevice.TryGetValue(unitParameter.DeviceName, out string savedActiveProfileName);
                    // The saved profile wins; the parameter's own active profile is used only when
                    // the saved name is not one of its available profiles.
                    if ((unitParameter.AvailableDeviceProfiles.Contains(savedActiveProfileName) == false && unitParameter.DeviceProfile == unitParameter.ActiveDeviceProfile) ||
                        unitParameter.DeviceProfile == savedActiveProfileName)
                    {
                        result.Add(unitParameter);
                    }
                }
                else
                {
                    // Single-profile devices ignore the saved selection and keep only parameters
                    // of their current active profile.
                    if (unitParameter.DeviceProfile == unitParameter.ActiveDeviceProfile)
                        result.Add(unitParameter);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets list of all devices that can work in different device profiles and that are active at the moment (in accordance to the loaded <see cref="GroupedEquipmentParameters"/>).
        /// <para> This functions brings device name and all its possible profiles, along with information which on is saved for the device at the moment. For some reasons, the saved active profile for the device might not fall into the list of avilable device profiles.</para>
        /// </summary>
        public static IList<(string deviceName, string[] availableDeviceProfiles, string[] availableDeviceProfilesSpecifiedForValidSiteLocations, string selectedDeviceProfile)> GetDevicesIntendedForProfileSelectionInfo(this IProductDefinition m, GroupedEquipmentParameters group)
        {
            // This dereferences m before any check, so a null definition throws here, unlike in
            // GetUnitParametersForActiveProfiles.
            Dictionary<string, string> selectedProfileByDevice = m.Current.ChannelsSetting.DeviceConfigurations?.ToDictionary(x => x.DeviceName, x => x.ActiveProfileName) ?? new Dictionary<string, string>();

            // Returns null rather than an empty list when there is no group.
            if (group is null)
                return default;

            // The first parameter of each device supplies the available profiles, so all
            // parameters of a device are expected to share that list. The third element keeps the
            // profiles that have no spectral parameter with sample integration times; the last is
            // null when nothing is saved.
            List<(string deviceName, string[] availableDeviceProfiles, string[] availableDeviceProfilesSpecifiedForValidSiteLocations, string selectedDeviceProfile)> result =
                group.AllUnitParameters.Where(x => x.AvailableDeviceProfiles?.Any() == true)
                                       .GroupBy(x => x.DeviceName)
                                       .Where(x => x.GroupBy(y => y.DeviceProfile).Select(y => string.Join("|", y.Select(z => z.SourceName).OrderBy(z => z))).Distinct().Count() > 1)
                                       .Select(x => (x.Key, x.First().AvailableDeviceProfiles, x.First().AvailableDeviceProfiles.Where(deviceProfile => false == x.Any(unitParameter => unitParameter.DeviceProfile == deviceProfile && (unitParameter.ToSpectralUnitParameter()?.SampleMeasurementModuleIntegrationTimesMs?.Any() == true))).ToArray(), selectedProfileByDevice.TryGetValue(x.Key, out string tmp) ? tmp : null))
                                       .ToList();

            return result;
        }
    }
}
