/*
 * Defines the numbered entries of the calibration-data service and three views built from them.
 * Entry holds the uint identifiers. EntityPropertyName turns a subset of them into property names
 * by calling GetEntityPropertyName on ServiceIds.CalibrationData. EntityPropertyDisplayName turns
 * them into readable labels, and EntryNumberToDisplayNameLookupTable maps an entry number back to
 * its label. Each nested class sets its static fields when it is first touched, so the name
 * classes and the table read Entry values that are already set, and a new entry has to be added to
 * Entry, to the name classes and to the table to appear everywhere.
 */
using System.Collections.Generic;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using static CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DevicePropertyDefinitions;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    public partial class DevicePropertyDefinitions
    {
        /// <summary>
        /// Every member is static, so nothing here depends on an instance; the class only groups
        /// the calibration numbering and the names derived from it.
        /// </summary>
        public class CalibrationDataDefinitions
        {
            /// <summary>
            /// Some entries are not defined by SOLVOTIA protocol document, but only by spectrometer software.
            /// CALREFEN is trying to retrieve configuration data from all the spectrometers connected, and therefore we need 
            /// to define them. They are added to CALREFEN virtual logical memory, and categorized as extended entry.
            /// </summary>
            public class Preset
            {
                /// <summary>
                /// 1 &lt;&lt; 12 is 4096, that is 0x1000, the same value as Entry.Coef0; by this
                /// threshold Coef0 through Coef4_Custom (0x1000 to 0x1014) are extended entries,
                /// while 1 to 30 are not.
                /// </summary>
                public static uint CalibrationDataFirstExtendedEntry = 1 << 12;
            }

            /// <summary>
            /// Entries are uint while service ids are ushort, and GetEntityPropertyName takes the
            /// service id as its receiver and the entry as its argument. These are static fields
            /// rather than constants, so they cannot serve as switch case labels; comparisons or
            /// the lookup table have to be used instead.
            /// </summary>
            public class Entry
            {
                /// <summary>
                /// Numbers 1 to 30 run without gaps, so the n-th field in this first run has the
                /// number n; a new entry needs a number not used below, because the lookup table
                /// rejects duplicate keys.
                /// </summary>
                public static uint MemorySize = 1;
                public static uint SpectrometerClass = 2;
                public static uint SpectrometerType = 3;
                public static uint ModuleNumber = 4;
                public static uint PixelClockHz = 5;
                public static uint PixelNumberX = 6;
                public static uint PixelNumberY = 7;
                public static uint IntegrationTimeDefaultMs = 8;
                public static uint IntegrationTimeMinMs = 9;
                public static uint IntegrationTimeMaxMs = 10;
                public static uint AverageDefault = 11;
                public static uint AverageMin = 12;
                public static uint AverageMax = 13;
                public static uint DummyMeasurement = 14;
                public static uint DefaultROIXMin = 15;
                public static uint DefaultROIXMax = 16;
                public static uint DefaultROIYMin = 17;
                public static uint DefaultROIYMax = 18;
                public static uint ADCOffset = 19;
                public static uint SpectrumOffset = 20;
                public static uint SpectrumFactor = 21;
                public static uint ADCMax = 22;
                public static uint ElectronicBoardNumber = 23;
                public static uint ManufactoringDateModule = 24;
                public static uint ADCFactor = 25;
                public static uint ProductNumberModule = 26;
                public static uint ProductNumberSensorboard = 27;
                public static uint HwRevisionSensorboard = 28;
                public static uint ManufactoringDateSensorboard = 29;
                public static uint HwRevisionModule = 30;
                /// <summary>
                /// The coefficient block starts at 0x1000 (4096), equal to
                /// Preset.CalibrationDataFirstExtendedEntry, so every entry from here down counts
                /// as extended.
                /// </summary>
                public static uint Coef0 = 0x1000;
                public static uint Coef1 = 0x1001;
                public static uint Coef2 = 0x1002;
                public static uint Coef3 = 0x1003;
                public static uint Coef4 = 0x1004;
                /// <summary>
                /// 0x1005 is skipped: no field in this class uses it, so it has no property name,
                /// no label and no key in the lookup table.
                /// </summary>
                public static uint ModuleCompensationsGeneral = 0x1006;
                public static uint ModuleCompensationsMatrix = 0x1007;
                /// <summary>
                /// Forbidden, Forbidden2 and Forbidden3 receive property names but no display
                /// label, and they are left out of EntryNumberToDisplayNameLookupTable.
                /// </summary>
                public static uint Forbidden = 0x1008;
                public static uint Forbidden2 = 0x1009;
                public static uint DeviceProfile = 0x100A;
                public static uint ManufactureDate = 0x100B;
                public static uint CalibrationDate = 0x100C;
                public static uint Forbidden3 = 0x100D;
                public static uint ModuleCompensationSpectralSensitivity = 0x100E;
                /// <summary>
                /// Each custom coefficient sits 0x10 above its base entry, so Coef0_Custom is
                /// 0x1000 + 0x10 = 0x1010, and the series goes up to Coef4_Custom at 0x1014. Static
                /// field initializers run in textual order, so these lines must stay below Coef0 to
                /// Coef4. If they were moved above, they would read the default 0 and all become
                /// 0x10.
                /// </summary>
                public static uint Coef0_Custom = Coef0 + 0x10;
                public static uint Coef1_Custom = Coef1 + 0x10;
                public static uint Coef2_Custom = Coef2 + 0x10;
                public static uint Coef3_Custom = Coef3 + 0x10;
                public static uint Coef4_Custom = Coef4 + 0x10;

                /// <summary>
                /// 0xFFFF_FFFF is uint.MaxValue, far above any real entry here; it has no property
                /// name, no display label and no key in the lookup table.
                /// </summary>
                public static uint BroadcastAllEntryNumber = 0xffff_ffff;
            }

            /// <summary>
            /// Lives in spectrometer settings
            /// </summary>
            public class EntityPropertyName
            {
                /// <summary>
                /// Each name is computed once, when this class is first accessed, by calling
                /// GetEntityPropertyName on ServiceIds.CalibrationData (0x0010) with the entry
                /// number. Only the entries listed here get a property name. MemorySize,
                /// SpectrometerClass, PixelClockHz, IntegrationTimeDefaultMs, AverageDefault,
                /// DummyMeasurement, DefaultROIYMin, DefaultROIYMax, ADCOffset and ADCFactor have
                /// labels but no property name in this class.
                /// </summary>
                public static string ModuleNumber = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ModuleNumber);
                public static string Coef0 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef0);
                public static string Coef1 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef1);
                public static string Coef2 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef2);
                public static string Coef3 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef3);
                public static string Coef4 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef4);
                public static string Coef0_Custom = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef0_Custom);
                public static string Coef1_Custom = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef1_Custom);
                public static string Coef2_Custom = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef2_Custom);
                public static string Coef3_Custom = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef3_Custom);
                public static string Coef4_Custom = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Coef4_Custom);
                public static string ManufactoringDateModule = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ManufactoringDateModule);
                public static string ProductNumberModule = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ProductNumberModule);
                public static string ProductNumberSensorboard = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ProductNumberSensorboard);
                public static string HwRevisionSensorboard = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.HwRevisionSensorboard);
                public static string ManufactoringDateSensorboard = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ManufactoringDateSensorboard);
                public static string HwRevisionModule = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.HwRevisionModule);
                public static string ModuleCompensationsGeneral = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ModuleCompensationsGeneral);
                public static string ModuleCompensationsMatrix = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ModuleCompensationsMatrix);
                public static string ModuleCompensationSpectralSensitivity = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ModuleCompensationSpectralSensitivity);
                public static string Forbidden = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Forbidden);
                public static string Forbidden2 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Forbidden2);
                public static string Forbidden3 = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.Forbidden3);
                public static string ManufactureDate = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ManufactureDate);
                public static string CalibrationDate = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.CalibrationDate);
                public static string IntegrationTimeMinMs = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.IntegrationTimeMinMs);
                public static string IntegrationTimeMaxMs = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.IntegrationTimeMaxMs);
                public static string PixelNumberX = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.PixelNumberX);
                public static string PixelNumberY = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.PixelNumberY);
                public static string AverageMin = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.AverageMin);
                public static string AverageMax = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.AverageMax);
                public static string SpectrumOffset = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.SpectrumOffset);
                public static string SpectrumFactor = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.SpectrumFactor);
                public static string ADCMax = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ADCMax);
                public static string DefaultROIXMin = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.DefaultROIXMin);
                public static string DefaultROIXMax = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.DefaultROIXMax);
                public static string DeviceProfile = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.DeviceProfile);
                /// <summary>
                /// The field is named ModuleType but is built from Entry.SpectrometerType (3);
                /// Entry has no field called ModuleType.
                /// </summary>
                public static string ModuleType = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.SpectrometerType);
                public static string ElectronicBoardNumber = ServiceIds.CalibrationData.GetEntityPropertyName(Entry.ElectronicBoardNumber);
            }

            public class EntityPropertyDisplayName
            {
                /// <summary>
                /// nameof yields the bare member name, so nameof(Entry.PixelClockHz) is the string
                /// "PixelClockHz". Renaming an Entry field therefore also changes its label. Unlike
                /// the property names, these labels do not involve the service id at all.
                /// </summary>
                public static string MemorySize = nameof(Entry.MemorySize);
                public static string SpectrometerClass = nameof(Entry.SpectrometerClass);
                public static string SpectrometerType = nameof(Entry.SpectrometerType);
                public static string ModuleNumber = nameof(Entry.ModuleNumber);
                public static string PixelClockHz = nameof(Entry.PixelClockHz);
                public static string PixelNumberX = nameof(Entry.PixelNumberX);
                public static string PixelNumberY = nameof(Entry.PixelNumberY);
                public static string IntegrationTimeDefaultMs = nameof(Entry.IntegrationTimeDefaultMs);
                public static string IntegrationTimeMinMs = nameof(Entry.IntegrationTimeMinMs);
                public static string IntegrationTimeMaxMs = nameof(Entry.IntegrationTimeMaxMs);
                public static string AverageDefault = nameof(Entry.AverageDefault);
                public static string AverageMin = nameof(Entry.AverageMin);
                public static string AverageMax = nameof(Entry.AverageMax);
                public static string DummyMeasurement = nameof(Entry.DummyMeasurement);
                public static string DefaultROIXMin = nameof(Entry.DefaultROIXMin);
                public static string DefaultROIXMax = nameof(Entry.DefaultROIXMax);
                public static string DefaultROIYMin = nameof(Entry.DefaultROIYMin);
                public static string DefaultROIYMax = nameof(Entry.DefaultROIYMax);
                public static string ADCOffset = nameof(Entry.ADCOffset);
                public static string SpectrumOffset = nameof(Entry.SpectrumOffset);
                public static string SpectrumFactor = nameof(Entry.SpectrumFactor);
                public static string ADCMax = nameof(Entry.ADCMax);
                public static string Coef0 = nameof(Entry.Coef0);
                public static string Coef1 = nameof(Entry.Coef1);
                public static string Coef2 = nameof(Entry.Coef2);
                public static string Coef3 = nameof(Entry.Coef3);
                public static string Coef4 = nameof(Entry.Coef4);
                public static string ModuleCompensationsGeneral = nameof(Entry.ModuleCompensationsGeneral);
                public static string ModuleCompensationsMatrix = nameof(Entry.ModuleCompensationsMatrix);
                public static string DeviceProfile = nameof(Entry.DeviceProfile);
                public static string ElectronicBoardNumber = nameof(Entry.ElectronicBoardNumber);
                public static string ManufactoringDateModule = nameof(Entry.ManufactoringDateModule);
                public static string ADCFactor = nameof(Entry.ADCFactor);
                public static string ProductNumberModule = nameof(Entry.ProductNumberModule);
                public static string ProductNumberSensorboard = nameof(Entry.ProductNumberSensorboard);
                public static string HwRevisionSensorboard = nameof(Entry.HwRevisionSensorboard);
                public static string ManufactoringDateSensorboard = nameof(Entry.ManufactoringDateSensorboard);
                public static string HwRevisionModule = nameof(Entry.HwRevisionModule);
                public static string CalibrationDate = nameof(Entry.CalibrationDate);
                public static string ManufactureDate = nameof(Entry.ManufactureDate);
                /// <summary>
                /// This label is a literal rather than nameof, so it does not follow a rename. The
                /// lookup table pairs it with Entry.ModuleCompensationSpectralSensitivity, whose
                /// own name is longer than this label.
                /// </summary>
                public static string SpectralSensitivity = "SpectralSensitivity";
                public static string Coef0_Custom = nameof(Entry.Coef0_Custom);
                public static string Coef1_Custom = nameof(Entry.Coef1_Custom);
                public static string Coef2_Custom = nameof(Entry.Coef2_Custom);
                public static string Coef3_Custom = nameof(Entry.Coef3_Custom);
                public static string Coef4_Custom = nameof(Entry.Coef4_Custom);
            }

            /// <summary>
            /// Maps an entry number to its label. The collection initializer calls Add for each
            /// pair, so two Entry fields given the same number would throw ArgumentException while
            /// CalibrationDataDefinitions is type-initialized, and that surfaces as a
            /// TypeInitializationException on first use. There are 46 keys: every Entry field
            /// except the three Forbidden entries and BroadcastAllEntryNumber. Indexing with one of
            /// those, or with an unassigned number such as 0x1005, throws KeyNotFoundException,
            /// while TryGetValue returns false. Key 0x100E returns "SpectralSensitivity", not the
            /// entry's field name.
            /// </summary>
            public static readonly Dictionary<uint, string> EntryNumberToDisplayNameLookupTable = new Dictionary<uint, string>
            {
                { Entry.MemorySize , EntityPropertyDisplayName.MemorySize } ,
                { Entry.SpectrometerClass , EntityPropertyDisplayName.SpectrometerClass } ,
                { Entry.SpectrometerType , EntityPropertyDisplayName.SpectrometerType } ,
                { Entry.ModuleNumber , EntityPropertyDisplayName.ModuleNumber } ,
                { Entry.PixelClockHz , EntityPropertyDisplayName.PixelClockHz } ,
                { Entry.PixelNumberX , EntityPropertyDisplayName.PixelNumberX } ,
                { Entry.PixelNumberY , EntityPropertyDisplayName.PixelNumberY } ,
                { Entry.IntegrationTimeDefaultMs ,EntityPropertyDisplayName.IntegrationTimeDefaultMs  } ,
                { Entry.IntegrationTimeMinMs , EntityPropertyDisplayName.IntegrationTimeMinMs} ,
                { Entry.IntegrationTimeMaxMs , EntityPropertyDisplayName.IntegrationTimeMaxMs } ,
                { Entry.AverageDefault , EntityPropertyDisplayName.AverageDefault },
                { Entry.AverageMin , EntityPropertyDisplayName.AverageMin },
                { Entry.AverageMax , EntityPropertyDisplayName.AverageMax },
                { Entry.DummyMeasurement , EntityPropertyDisplayName.DummyMeasurement },
                { Entry.DefaultROIXMin , EntityPropertyDisplayName.DefaultROIXMin },
                { Entry.DefaultROIXMax , EntityPropertyDisplayName.DefaultROIXMax },
                { Entry.DefaultROIYMin , EntityPropertyDisplayName.DefaultROIYMin },
                { Entry.DefaultROIYMax , EntityPropertyDisplayName.DefaultROIYMax },
                { Entry.ADCOffset , EntityPropertyDisplayName.ADCOffset },
                { Entry.SpectrumOffset , EntityPropertyDisplayName.SpectrumOffset },
                { Entry.SpectrumFactor , EntityPropertyDisplayName.SpectrumFactor },
                { Entry.ADCMax , EntityPropertyDisplayName.ADCMax },
                { Entry.ElectronicBoardNumber , EntityPropertyDisplayName.ElectronicBoardNumber },
                { Entry.ManufactoringDateModule , EntityPropertyDisplayName.ManufactoringDateModule },
                { Entry.ADCFactor , EntityPropertyDisplayName.ADCFactor },
                { Entry.ProductNumberModule , EntityPropertyDisplayName.ProductNumberModule },
                { Entry.ProductNumberSensorboard , EntityPropertyDisplayName.ProductNumberSensorboard },
                { Entry.HwRevisionSensorboard , EntityPropertyDisplayName.HwRevisionSensorboard },
                { Entry.ManufactoringDateSensorboard , EntityPropertyDisplayName.ManufactoringDateSensorboard },
                { Entry.HwRevisionModule , EntityPropertyDisplayName.HwRevisionModule },
                { Entry.Coef0 , EntityPropertyDisplayName.Coef0 },
                { Entry.Coef1 , EntityPropertyDisplayName.Coef1 },
                { Entry.Coef2 , EntityPropertyDisplayName.Coef2 },
                { Entry.Coef3 , EntityPropertyDisplayName.Coef3 },
                { Entry.Coef4 , EntityPropertyDisplayName.Coef4 },
                { Entry.ModuleCompensationsGeneral , EntityPropertyDisplayName.ModuleCompensationsGeneral },
                { Entry.ModuleCompensationsMatrix , EntityPropertyDisplayName.ModuleCompensationsMatrix },
                { Entry.DeviceProfile , EntityPropertyDisplayName.DeviceProfile },
                { Entry.CalibrationDate , EntityPropertyDisplayName.CalibrationDate },
                { Entry.ManufactureDate , EntityPropertyDisplayName.ManufactureDate },
                { Entry.ModuleCompensationSpectralSensitivity , EntityPropertyDisplayName.SpectralSensitivity },
                { Entry.Coef0_Custom , EntityPropertyDisplayName.Coef0_Custom },
                { Entry.Coef1_Custom , EntityPropertyDisplayName.Coef1_Custom },
                { Entry.Coef2_Custom , EntityPropertyDisplayName.Coef2_Custom },
                { Entry.Coef3_Custom , EntityPropertyDisplayName.Coef3_Custom },
                { Entry.Coef4_Custom , EntityPropertyDisplayName.Coef4_Custom }
            };
        }
    }
}
