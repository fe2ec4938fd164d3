/*
 * Reads identity and version data from a device at a given address through a CenServer. Most
 * readers send a ReadDescriptorCmd for one descriptor entry, retrying up to three times, and turn
 * the first returned property into text or a number. When a command fails or returns no
 * descriptors, a reader returns an empty string, an empty array, null or a floor value of 1. The
 * application and bootloader readers first run GetFeatureCmd and read a descriptor entry only when
 * bit 0x800 of the feature mask is set. Descriptor text passes through ToAsciiString, which cuts
 * it at the first NUL.
 */
using System;
using System.Linq;

using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Upload;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Capture;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Service;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Spi;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AppManagment;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    public static class CenServerExtensions
    {
        /// <summary>
        /// Reads descriptor entry 26 and strips any mix of leading '0' and '-' characters, so
        /// "00-123" becomes "123" and "0-0-5" becomes "5". A failed command, an empty or null
        /// descriptor list, or a non-string value all give an empty string.
        /// </summary>
        public static string ReadSapNo(this CenServer server, byte addr)
        {
            var sapno = string.Empty;

            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 26,
            };
            if (server.ExecuteCmd(readDescriptorCmd))
            {
                if (readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
                {
                    sapno = readDescriptorCmd.Descriptors[0].ToAsciiString().TrimStart('0', '-');
                }
            }

            return sapno;
        }

        /// <summary>
        /// Reads descriptor entry 1 as text, cut at the first NUL. Any failure gives an empty
        /// string.
        /// </summary>
        public static string ReadHwName(this CenServer server, byte addr)
        {
            var hwname = string.Empty;

            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 1,
            };
            if (server.ExecuteCmd(readDescriptorCmd))
            {
                if (readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
                {
                    hwname = readDescriptorCmd.Descriptors[0].ToAsciiString();
                }
            }

            return hwname;
        }

        /// <summary>
        /// Reads descriptor entry 29 only when the device reports bit 0x800 in its feature mask.
        /// When the bit is clear there is no other source, so the result is an empty string.
        /// </summary>
        public static string ReadBootloaderVersion(this CenServer server, byte addr)
        {
            var bootloaderVersion = string.Empty;

            var getFeatureCmd = new GetFeatureCmd
            {
                DestAddr = addr,
            };
            bool succeeded;
            // An exception from the feature query counts the same as a clear bit, so a device that
            // cannot answer GetFeatureCmd yields an empty version and does not abort the caller.
            try
            {
                succeeded = server.ExecuteCmd(getFeatureCmd) && (getFeatureCmd.FeatureSetBitMask & 0x00000800) != 0;
            }
            catch (Exception)
            {
                succeeded = false;
            }
            if (succeeded)
            {
                var readDescriptorCmd = new ReadDescriptorCmd
                {
                    DestAddr = addr,
                    MaxRetryCount = 3,
                    DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                    EntryNumber = 29,
                };
                if (server.ExecuteCmd(readDescriptorCmd))
                {
                    if (readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
                    {
                        bootloaderVersion = readDescriptorCmd.Descriptors[0].ToAsciiString();
                    }
                }
            }
            return bootloaderVersion;
        }

        /// <summary>
        /// Chooses its source by the same feature bit as ReadBootloaderVersion. With the bit set it
        /// reads descriptor entry 30, and an empty descriptor reply then leaves the result empty
        /// without trying the fallback.
        /// </summary>
        public static string ReadApplicationVersion(this CenServer server, byte addr)
        {
            var applicationVersion = string.Empty;

            var getFeatureCmd = new GetFeatureCmd
            {
                DestAddr = addr,
            };
            bool succeeded;
            try
            {
                succeeded = server.ExecuteCmd(getFeatureCmd) && (getFeatureCmd.FeatureSetBitMask & 0x00000800) != 0;
            }
            catch (Exception)
            {
                succeeded = false;
            }
            if (succeeded)
            {
                var readDescriptorCmd = new ReadDescriptorCmd
                {
                    DestAddr = addr,
                    MaxRetryCount = 3,
                    DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                    EntryNumber = 30,
                };
                if (server.ExecuteCmd(readDescriptorCmd))
                {
                    if (readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
                    {
                        applicationVersion = readDescriptorCmd.Descriptors[0].ToAsciiString();
                    }
                }
            }
            else
            {
                // Used when the bit is clear or the feature query failed or threw. Trim removes
                // NULs from both ends of the reply instead of cutting at the first one, so
                // "1.2\0\0" becomes "1.2".
                var getDevAppVerCmd = new GetApplicationVersionCmd
                {
                    DestAddr = addr,
                    MaxRetryCount = 3,
                };

                if (server.ExecuteCmd(getDevAppVerCmd))
                {
                    applicationVersion = getDevAppVerCmd.ApplicationVersion.Trim('\0');
                }
            }
            return applicationVersion;
        }

        /// <summary>
        /// Returns the text before the first NUL, so "ABC\0\0" gives "ABC", and a string without
        /// NUL is returned whole. A property whose Value is not a string gives an empty string.
        /// </summary>
        public static string ToAsciiString(this Property desc)
        {
            var result = string.Empty;
            if (desc.Value is string strValue)
            {
                var endPos = strValue.IndexOf('\0');
                result = endPos >= 0 ? strValue.Substring(0, endPos) : strValue;
            }

            return result;
        }

        /// <summary>
        /// Reads descriptor entry 18 as text; any failure gives an empty string.
        /// </summary>
        public static string ReadSerialNo(this CenServer server, byte addr)
        {
            var snStr = string.Empty;

            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 18,
            };
            if (server.ExecuteCmd(readDescriptorCmd))
            {
                if (readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
                {
                    snStr = readDescriptorCmd.Descriptors[0].ToAsciiString();
                }
            }

            return snStr;
        }

        /// <summary>
        /// Reads descriptor entry 20 as a number. Convert.ToUInt32 is not guarded here, so a value
        /// that cannot be converted throws to the caller.
        /// </summary>
        public static uint ReadFwBundleVersion(this CenServer server, byte addr)
        {
            uint version = 0;

            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 20,
            };
            if (server.ExecuteCmd(readDescriptorCmd) && readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
            {
                version = Convert.ToUInt32(readDescriptorCmd.Descriptors[0].Value);
            }

            // Floors the result at 1: a failed read or a stored 0 both give 1, while 5 stays 5.
            return System.Math.Max(version, 1);
        }

        /// <summary>
        /// Prefers descriptor entry 27. An empty or whitespace-only text counts as missing, and the
        /// interface query is then used instead.
        /// </summary>
        public static string ReadFwBundleInfo(this CenServer server, byte addr)
        {
            // try to read from descriptor first
            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 27,
            };
            if (server.ExecuteCmd(readDescriptorCmd) && readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
            {
                var fwBundleInfo = readDescriptorCmd.Descriptors[0].ToAsciiString();

                if (!string.IsNullOrWhiteSpace(fwBundleInfo))
                {
                    return fwBundleInfo;
                }
            }

            // otherwise read from interface
            return GetInterfaceFirmwareVersion(server, addr);
        }

        /// <summary>
        /// Runs three separate commands without retries and ignores their results. The string is
        /// built from whatever each command holds after its attempt, joined by single spaces.
        /// </summary>
        public static string GetInterfaceFirmwareVersion(this CenServer server, byte addr)
        {
            var getAppVersionCmd = new GetApplicationVersionCmd { DestAddr = addr };
            server.ExecuteCmd(getAppVersionCmd);

            var getAppNameCmd = new GetApplicationNameCmd { DestAddr = addr };
            server.ExecuteCmd(getAppNameCmd);

            var getAppDateCmd = new GetApplicationDateCmd { DestAddr = addr };
            server.ExecuteCmd(getAppDateCmd);
            
            return $"{getAppVersionCmd.ApplicationVersion} {getAppNameCmd.ApplicationName} {getAppDateCmd.ApplicationDate}";
        }

        /// <summary>
        /// Reads descriptor entry 23 as text; any failure gives an empty string.
        /// </summary>
        public static string ReadProductRevision(this CenServer server, byte addr)
        {
            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 23,
            };
            if (server.ExecuteCmd(readDescriptorCmd) && readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
            {
                return readDescriptorCmd.Descriptors[0].ToAsciiString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads descriptor entry 19 as a number. A failed read or a stored 0 gives 1, and
        /// conversion errors are not caught.
        /// </summary>
        public static uint ReadElectronicRevision(this CenServer server, byte addr)
        {
            uint hardwareVersion = 0;

            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 19,
            };
            if (server.ExecuteCmd(readDescriptorCmd) && readDescriptorCmd.Descriptors != null && readDescriptorCmd.Descriptors.Count > 0)
            {
                hardwareVersion = Convert.ToUInt32(readDescriptorCmd.Descriptors[0].Value);
            }

            return System.Math.Max(hardwareVersion, 1);
        }

        /// <summary>
        /// Splits the application version at dots, so "1.2.3" gives ["1", "2", "3"]. A failed
        /// command gives an empty array, never null.
        /// </summary>
        public static string[] ReadAppVersion(this CenServer server, byte addr)
        {
            var getAppVerCmd = new GetApplicationVersionCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr
            };

            if (server.ExecuteCmd(getAppVerCmd))
            {
                return getAppVerCmd.ApplicationVersion.Split('.');
            }

            return new string[0];
        }

        /// <summary>
        /// True only when descriptor entries 16 and 17 can both be read and both convert to a
        /// nonzero byte. Values 1 and 1 give true, and 1 and 0 give false.
        /// </summary>
        public static bool HasValidApp(this CenServer server, byte addr)
        {
            var readAppValidCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 16
            };

            var readValidCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DestAddr = addr,
                DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor,
                EntryNumber = 17
            };

            // Either command failing returns false; the second command is not sent when the first
            // fails, because of short-circuit evaluation.
            if (!server.ExecuteCmd(readAppValidCmd)
                || !server.ExecuteCmd(readValidCmd))
            {
                return false;
            }

            if (readAppValidCmd.Descriptors?.Count == 0
                || readValidCmd.Descriptors?.Count == 0)
            {
                return false;
            }

            // Any exception from indexing or converting the two values is turned into true for
            // addresses DescriptorStore marks as multiplexers. For all other addresses it is
            // rethrown.
            try
            {
                var appIsExecutable = Convert.ToByte(readAppValidCmd.Descriptors[0].Value) != 0;
                var appIsValid = Convert.ToByte(readValidCmd.Descriptors[0].Value) != 0;

                return appIsExecutable && appIsValid;
            }
            catch
            {
                if (DescriptorStore.IsMultiplexer(addr))
                {
                    return true;
                }

                throw;
            }
        }

        /// <summary>
        /// Requests every descriptor entry in one broadcast read with a 10 s timeout, ten times the
        /// service default. The full collection is returned on success, or null on failure.
        /// </summary>
        public static PropertyCollection ReadAllDescriptors(this CenServer server, byte addr)
        {
            var readDescriptorCmd = new ReadDescriptorCmd
            {
                MaxRetryCount = 3,
                DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId,
                EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber,
                TimeoutMs = 10000,
                DestAddr = addr,
            };

            return server.ExecuteCmd(readDescriptorCmd) ? readDescriptorCmd.Descriptors : null;
        }

        /// <summary>
        /// Reads all entries of the given service with a 5 s timeout. On success props holds the
        /// returned properties and the result is 0. On failure props is null and the result is the
        /// command's status code.
        /// </summary>
        public static ushort ReadDeviceProperties(this CenServer server, byte addr, ushort serviceId, out PropertyCollection props, int forceDeviceId = -1)
        {
            var devicePropertyCmd = new DevicePropertyCmd();
            // Keeps the command's default device ID so it can be put back after the run; a
            // negative forceDeviceId leaves the default in use.
            var deviceId = devicePropertyCmd.DeviceId;

            devicePropertyCmd.IsSetCmd = false;
            devicePropertyCmd.ServiceID = serviceId;

            if (forceDeviceId >= 0)
            {
                devicePropertyCmd.DeviceId = (byte)forceDeviceId;
            }

            devicePropertyCmd.EntryNumber = DevicePropertyDefinitions.CalibrationDataDefinitions.Entry.BroadcastAllEntryNumber;
            devicePropertyCmd.TimeoutMs = 5000;
            devicePropertyCmd.DestAddr = addr;

            var resp = server.ExecuteCmd(devicePropertyCmd);
            devicePropertyCmd.DeviceId = deviceId;

            props = resp ? devicePropertyCmd.DeviceProperties : null;

            // On failure only the low byte of Status is kept, so 0x1203 becomes 0x03. A 0 result
            // therefore always means success.
            return !resp ? (byte) (devicePropertyCmd.Status & 0xFF) : (ushort) 0; // remove payload info from ret status code
        }
    }
}
