using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Describes the flash layout of one download type: its sector start addresses and the block
    /// size used for writing.
    /// </summary>
    public class DownloadType
    {
        public ushort Type { get; protected set; }

        /// <summary>
        /// Contains the address of starting at sector 1. The detection of the sector depends on this
        /// </summary>
        public uint StartSectorAddress { get; protected set; }

        /// <summary>
        /// Microcontroller: Auf RAM basierende Downloadinfo für je 8 Sektoren an die Adresse StartSectorAddress
        /// - downloadType 11/12: sector 0-15 mit je 4k, 16-30 mit je 32k
        /// Gesamt muss das Image in den Flash passen.
        /// 
        /// In principle: the total size of the flash (used for the secotor list)
        /// </summary>
        public byte SectorNumber { get; protected set; }

        /// <summary>
        /// List of available sectors and their start addresses (last address is included)
        /// </summary>
        public Dictionary<byte, uint> Sectors { get; protected set; }
        public byte BlockSize { get; protected set; }

        /// <summary>
        /// These are shared static instances, and their Sectors dictionaries are filled on first
        /// lookup. Two threads doing the first lookup at the same time could both fill the same
        /// dictionary.
        /// </summary>
        public static List<DownloadType> AvailableTypes =
        //    harmonisation of the subsequent numbers means the different device generations used
            new List<DownloadType> {
            // Typ 6 (Mikrocontroller-Unterstützung)
            //            *) sector  0-3:  jeweils 32k Byte, CAN-Bootsektoren
            //            *) sector  4-13: jeweils 32k Byte
            //            *) sector 14-20: jeweils  4k Byte
                new DownloadType
                {
                    Type = 6, 
                    StartSectorAddress = 32768, 
                    SectorNumber = 20,
                    BlockSize = 128
                },

            // Typ 11 (Mikrocontroller-Unterstützung)
            //            *) sector  0-15: jeweils 4k Byte, CAN-Bootsektoren
            //            *) sector 16-30: jeweils 32k Byte
                new DownloadType
                {
                    Type = 11, 
                    StartSectorAddress = 0, 
                    SectorNumber = 30,
                    BlockSize = 128
                },

            // Typ 12 (Mikrocontroller-Unterstützung)
            //            *) sector  0-15: jeweils 4k Byte, CAN-Bootsektoren
            //            *) sector 16-30: jeweils 32k Byte
                new DownloadType
                {
                    Type = 12, 
                    StartSectorAddress = 0, 
                    SectorNumber = 30,
                    BlockSize = 128
                },

            // Typ 13 (FPGA-Unterstützung)
            //            *) sector  0-16: jeweils 32k Byte
                new DownloadType
                {
                    Type = 13, 
                    StartSectorAddress = 00, 
                    SectorNumber = 16,
                    BlockSize = 128
                },
    
            // Typ 33 (Mikrocontroller-Unterstützung)
            //            only Firmware
            //            *) sector  0-16: jeweils 512 Byte
                new DownloadType
                {
                    Type = 33,
                    StartSectorAddress = 0, 
                    SectorNumber = 16,
                    BlockSize = 128
                },

            // Typ 40 (Mikrocontroller-Unterstützung)
            //            only application
            //            *) sector  0-112: jeweils 512 Byte
                new DownloadType
                {
                    Type = 40,
                    StartSectorAddress = 0, 
                    SectorNumber = 112,
                    BlockSize = 128
                },

            // Typ 43 (Mikrocontroller-Unterstützung)
            //            Firmware PIA1B
            //            *) sector  0-64: jeweils 64K Byte
                new DownloadType { Type = 43, StartSectorAddress = 0, SectorNumber = 64, BlockSize = 128 },

            // Typ 44 (Mikrocontroller-Unterstützung)
            //            Firmware CPC1B
            //            *) sector  0-128: jeweils 64K Byte
                new DownloadType { Type = 44, StartSectorAddress = 0, SectorNumber = 128, BlockSize = 128 },
            };
        
        /// <summary>
        /// Returns null for an unknown type number. A listed type without a case below keeps an
        /// empty Sectors dictionary, which makes every sector search find nothing.
        /// </summary>
        public static DownloadType GetDownloadTypeByTypeNumber(ushort typenumber)
        {
            foreach (DownloadType dt in AvailableTypes)
            {
                if (dt.Type.Equals(typenumber))
                {
                    // Fill sectors if they are not filled
                    if (dt.Sectors == null)
                    {
                        dt.Sectors = new Dictionary<byte, uint>();

                        uint address = dt.StartSectorAddress;
                        switch (typenumber) {
                            case 6:
                                // Type 6 starts at 32768: sectors 0-13 are 32 KiB each, so sector
                                // 14 starts at 32768 + 14*32768 = 491520, and sectors 14-20 are 4
                                // KiB each.
                                for (byte i = 0; i < 14; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 32 * 1024;
                                }

                                for (byte i = 14; i < dt.SectorNumber + 1; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 4 * 1024;
                                }
                                break;
                            case (11):  // since firmware version app 1.7.1 all modules of the following flash architecture:
                            case (12): // new downloadtype (Module e.g. IPM1D4/MC-1DC) with bigger memory, e.g. All DV sensors
                                // Sectors 0-15 are 4 KiB, so sector 16 starts at 65536, and
                                // sectors 16-30 are 32 KiB each.
                                for (byte i = 0; i < 16; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 4 * 1024;
                                }

                                for (byte i = 16; i < dt.SectorNumber + 1; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 32 * 1024;
                                }
                                break;
                            case (13):
                                //Ab Firmware *.*.*.8 müsste es mit dem Sektorlayout Typ11/12 gehen.  

                                for (byte i = 0; i < dt.SectorNumber + 1; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 32 * 1024;
                                }
                                break;
                            case (33):
                            case (40):
                                for (byte i = 0; i < dt.SectorNumber + 1; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 512;
                                }
                                break;
                            case (43):
                            case (44):
                                for (byte i = 0; i < dt.SectorNumber + 1; i++)
                                {
                                    dt.Sectors.Add(i, address);
                                    address += 1024 * 64;
                                }
                                break;
                        }
                    }

                    return dt;
                }
            }

            return null;
        }
    }
}
