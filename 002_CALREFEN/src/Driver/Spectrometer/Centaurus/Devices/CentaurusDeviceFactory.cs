/*
 * Picks a concrete device class from the hardware article numbers reported for a system, then sets
 * it up. CreateCentaurusDevice first normalizes the caller's list in place, then walks it in order
 * and stops at the first number that matches a case. A few cases call GetClh711Device or
 * GetA8A10Device, which search the whole list for a lamp or sensor number that selects a more
 * specific class and returns a name prefix. Every chosen device gets its connection type, child
 * components, composite name and address in that order. If nothing matches, a fallback class is
 * chosen from the connection type alone.
 */
using CALREFEN.Driver.Spectrometer.HardwareScan;
namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using CALREFEN.Common.Constants;
  using CALREFEN.Driver.Spectrometer.Centaurus.Modules;
  using CALREFEN.Driver.Spectrometer.Centaurus.Service;

  /// <summary>The centaurus device factory.</summary>
  public class CentaurusDeviceFactory
  {
    /// <summary>
    /// These article numbers are compared with the normalized list, so they must be written in
    /// lower case and without leading zeros or hyphens, or no entry can ever equal them.
    /// </summary>
    private const string COROMA_PROCESS_107_18_0007 = "2074-398";
    private const string MCS721_107_16_0006_01 = "2100-657";
    private const string MCS722C_107_16_0025_01 = "2100-656";
    private const string MCS723_107_16_0016_00 = "2100-654";
    private const string MCS724TRANS_107_16_0016_00 = "2090-042";
    private const string MCS731_107_16_0006_01 = "2176-348";
    private const string MCS732_107_16_0025_01 = "2176-349";
    private const string CORONA_7_C = "2149-284";
    private const string CORONA_7_CF = "2149-285";
    private const string CORONA_7_VIS = "2159-935";
    private const string HARVEST_LAB_4000_107_18_0005_00 = "2511-171";
    private const string HALOS_107_18_0010_00 = "2571-253";
    private const string AURA_BUS_WO_FILTER_107_16_0054_00 = "2373-174";
    private const string AURA_BUS_FILTER_107_16_0051_00 = "2338-528";
    private const string AURA_LCS_107_16_0055_00 = "2353-820";
    private const string CENT_SENSOR_A8_107_18_0004_01 = "2183-938";
    private const string CENT_SENSOR_A10_107_18_0032_01 = "2312-490";
    private const string NIR_LAMP_CLH_711 = "2161-120";

    /// <summary>The create centaurus device.</summary>
    /// <param name="listSAP">The list of serial numbers of the modules.
    /// 
    /// </param>
    /// <param name="connectionType">
    /// The connection type.
    /// </param>
    /// <param name="connectionString">
    /// The connection string.
    /// </param>
    /// <returns>
    /// The <see cref="IDevice"/>.
    /// </returns>
    public static IDevice CreateCentaurusDevice(IList<string> listSAP, DeviceConnectionType connectionType, string connectionString)
    {
      // This rewrites the caller's list, so the caller sees the normalized values afterwards. For
      // example, "002074-398" becomes "2074-398".
      for (var i = 0; i < listSAP.Count; i++)
      {
        listSAP[i] = listSAP[i].TrimStart('0', '-').ToLower();
      }

      // These constants are declared inside the method, so only this switch uses them; they follow
      // the same normalized form as the class constants.
      const string CORONA_EXTREME_107_18_0017 = "2194-357";
      const string CORONA_EXTREME_107_18_0019 = "2194-358";
      const string INGaAs_xtrem = "2117-775";

      // List order decides the result when several numbers match, because the first matching entry
      // returns at once.
      foreach (var sap in listSAP)
      {
        var name = string.Empty;
        DeviceBase device = null;

        // Numbers with no case leave device null, and the loop moves on to the next entry.
        switch (sap)
        {
          // CORONA EXTREME
          case "2056-190":
          case INGaAs_xtrem:
          case CORONA_EXTREME_107_18_0017:
          case CORONA_EXTREME_107_18_0019:
            {
              device = new CoronaExtremeProfiledDevice();
              name = "Corona extreme";
              break;
            }

          case "1999-849":
          case "2193-098":
            {
              // This creates the same class as the group above; only the composite name differs.
              device = new CoronaExtremeProfiledDevice();
              name = "Corona extreme smart";
              break;
            }

          case COROMA_PROCESS_107_18_0007:
            {
              device = new CoronaProcessDevice();
              name = "Corona process";
              break;
            }

          // MCS721
          case MCS721_107_16_0006_01:
            {
              // Passing false selects the 721 variant. If the lamp number is found, break skips
              // the sensor check, so the lamp takes priority over the sensors.
              device = GetClh711Device(listSAP, false, out name);
              if (device != null)
              {
                break;
              }

              // When no sensor is found, the helper leaves name empty and the default type is
              // used, so the name is just the model suffix. When a sensor is found, its prefix
              // comes before the suffix.
              device = GetA8A10Device(listSAP, false, false, out name) ?? new Mcs721Type();
              name += "MCS721";
              break;
            }

            // MCS722c
          case MCS722C_107_16_0025_01:
            {
              // doubleBeam is true here, so an A10 sensor selects the 722 variant instead of the
              // 721 one.
              device = GetA8A10Device(listSAP, false, true, out name) ?? new Mcs722Type();
              name += "MCS722";
              break;
            }

          // MCS723
          case MCS723_107_16_0016_00:
            {
              device = GetA8A10Device(listSAP, false, false, out name) ?? new Mcs723Type();
              name += "MCS723";
              break;
            }

          // MCS724
          case MCS724TRANS_107_16_0016_00:
            {
              device = GetA8A10Device(listSAP, false, false, out name) ?? new Mcs723Type();
              name += "MCS724";
              break;
            }

          // MCS731
          case MCS731_107_16_0006_01:
            {
              // mcs73X is true, so the helper returns classes from the 731 family.
              device = GetA8A10Device(listSAP, true, false, out name) ?? new Mcs731Type();
              name += "MCS731";
              break;
            }

          // MCS732
          case MCS732_107_16_0025_01:
            {
              // Both flags are true, so an A10 sensor selects the 732 class.
              device = GetA8A10Device(listSAP, true, true, out name) ?? new Mcs732Type();
              name += "MCS732";
              break;
            }

          // CORONA 7.C
          case CORONA_7_C:
            {
              device = new Corona7CType();
              name = "Corona 7 C";
              break;
            }

          // CORONA 7.CF
          case CORONA_7_CF:
            {
              device = new Corona7CFType();
              name = "Corona 7 CF";
              break;
            }

          // CORONA 7.VIS
          case CORONA_7_VIS:
            {
              device = new Corona7VisType();
              name = "Corona 7 VIS";
              break;
            }

          // HARVEST LAB
          case "2110-309":
          case "2230-954":
            {
              device = new RalsaRo3000Device();
              name = "RalsaRo 3000";
              break;
            }

          case "2183-271":
          case "2525-924":
          case "2546-352":
            {
              device = new RalsaRo3000Rev11Device();
              name = "RalsaRo 3000";
              break;
            }

          case HARVEST_LAB_4000_107_18_0005_00:
            {
              // The same article number gives a bridge-mode class over TCP and a direct class for
              // any other connection type.
              if (connectionType == DeviceConnectionType.Tcp)
              {
                device = new RalsaRo4000BridgeModeDevice();
                name = "RalsaRo 4000 Bridge-Mode";
              }
              else
              {
                device = new RalsaRo4000Device();
                name = "RalsaRo 4000";
              }

              break;
            }

          // The same TCP split applies here as in the case above.
          case HALOS_107_18_0010_00:
            {
              if (connectionType == DeviceConnectionType.Tcp)
              {
                device = new HalosBridgeModeDevice();
                name = "Halos Bridge-Mode";
              }
              else
              {
                device = new HalosDevice();
                name = "Halos";
              }

              break;
            }

          case "2207-870":
          case "2227-503":
            {
              device = new AuraHandheldNirDevice();
              name = "AURA handheld NIR";
              break;
            }

            // Aura Single Beams
          case AURA_BUS_WO_FILTER_107_16_0054_00:
            {
              device = new AuraSingleBeamUsbType();
              name = "BUS wo filter";
              break;
            }

          case AURA_BUS_FILTER_107_16_0051_00:
            {
              device = new AuraSingleBeamUsbType();
              name = "BUS with filter";
              break;
            }

          case AURA_LCS_107_16_0055_00:
            {
              device = new AuraSingleBeamUsbType();
              name = "LCS";
              break;
            }
        }

        // Only a matched case reaches this point; the first match ends the whole method.
        if (device != null)
        {
          // This must come before CreateChildComponents, because the creation code copies
          // this.ConnectionType into its creation flags.
          device.ConnectionType = connectionType;
          // Child components are built before renaming, so RenameComposite applies to a fully
          // populated composite.
          device.CreateChildComponents();
          device.RenameComposite(name);
          // The address is assigned last, after the device is fully built.
          device.DeviceAddress = connectionString;

          return device;
        }
      }

      // fallback type for composites, which can not be determined otherwise
      switch (connectionType)
      {
        // This fallback is also reached when the list is empty or none of its numbers match.
        case DeviceConnectionType.Tcp:
          {
            var device = new AuraSingleBeamEthernetType();
            device.CreateChildComponents();
            device.RenameComposite("Aura Ethernet");
            device.DeviceAddress = connectionString;
            return device;
          }

        case DeviceConnectionType.Usb:
          {
            var device = new AuraSingleBeamUsbType();
            device.CreateChildComponents();
            device.RenameComposite("Aura USB");
            device.DeviceAddress = connectionString;
            return device;
          }

        case DeviceConnectionType.LibUsb:
          {
            // Here the connection type is set in the initializer, so it is already in place when
            // CreateChildComponents runs.
            var device = new AuraSingleBeamUsbType { ConnectionType = connectionType };
            device.CreateChildComponents();
            device.RenameComposite("Aura LibUsb");
            device.DeviceAddress = connectionString;
            return device;
          }

        // Both serial connection types share one branch; the type actually passed in is kept on
        // the device.
        case DeviceConnectionType.RS232:
        case DeviceConnectionType.CzCanRS232:
          {
            var device = new AuraSingleBeamUsbType { ConnectionType = connectionType };
            device.CreateChildComponents();
            device.RenameComposite("Aura RS232");
            device.DeviceAddress = connectionString;
            return device;
          }

        // Any other connection type produces no device, and the caller receives null.
        default:
          return null;
      }
    }

    /// <summary>
    /// Returns null with an empty name when neither sensor number is in the list. The caller then
    /// uses its default class through the ?? operator.
    /// </summary>
    private static DeviceBase GetA8A10Device(IList<string> listSAP, bool mcs73X, bool doubleBeam, out string name)
    {
      name = string.Empty;
      DeviceBase device;

      // The A8 check runs first, so it wins when both sensors are listed. doubleBeam is not used
      // in this branch.
      if (listSAP.Any(s => s == CENT_SENSOR_A8_107_18_0004_01))
      {
        device = mcs73X ? (DeviceBase)new OfrA10Mcs731Device() : new OfrA10Mcs721Device();
        name = "OFR A10 - ";
        return device;
      }

      // For the A10 sensor, the two flags together pick one of four classes.
      if (listSAP.Any(s => s == CENT_SENSOR_A10_107_18_0032_01))
      {
        if (doubleBeam)
        {
          device = mcs73X ? (DeviceBase)new OfrA10cMcs732Device() : new OfrA10cMcs722Device();
        }
        else
        {
          device = mcs73X ? (DeviceBase)new OfrA10cMcs731Device() : new OfrA10cMcs721Device();
        }

        name = "OFR A10c - ";
        return device;
      }

      return null;
    }

    private static DeviceBase GetClh711Device(IList<string> listSAP, bool mcs73X, out string name)
    {
      name = string.Empty;
      // If the lamp number is absent, this returns null with an empty name, and the caller goes on
      // to the sensor check.
      if (listSAP.Any(s => s == NIR_LAMP_CLH_711))
      {
        var device = mcs73X ? (DeviceBase)new Mcs731Clh711Type() : new Mcs721Clh711Type();
        name = mcs73X ? "MCS731 & CLH711" : "MCS721 & CLH711";
        return device;
      }

      return null;
    }
  }
}
