/*
 * Defines the numbered entries of the LED service and the property names, readable labels and
 * number-to-label table derived from them. The entry numbers are laid out in seven-number blocks,
 * one per LED, with the lamp and board entries placed between the fourth and fifth blocks.
 * Property names come from calling GetEntityPropertyName on ServiceIds.Led with each entry, and
 * labels come from nameof on the Entry fields. The lookup table pairs each of the same 65 entries
 * with its label. Adding an entry means touching Entry, both name classes and the table, and its
 * number must be unique or the table fails to build.
 */
using System.Collections.Generic;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using static CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DevicePropertyDefinitions;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    public partial class DevicePropertyDefinitions
    {
        /// <summary>
        /// Follows the same pattern as the calibration definitions: an Entry class, two name
        /// classes derived from it, and a table mapping numbers to labels.
        /// </summary>
        public class LedDataDefinitions
        {
            /// <summary>
            /// Each of LED1 to LED8 owns seven consecutive numbers in a fixed order: CurrentMin,
            /// CurrentMax, Current, Wavelength, State, Lifetime and MaximumLifetime, at offsets 0
            /// to 6 from the block start. These are static fields rather than constants, so they
            /// cannot be used as switch case labels.
            /// </summary>
            public class Entry
            {
                /// <summary>
                /// MemorySize is 1 here as in the calibration service; the two services keep their
                /// numbers in separate classes and separate lookup tables, so equal values do not
                /// clash there.
                /// </summary>
                public static uint MemorySize = 1;
                /// <summary>
                /// LED1's block starts at 2. For LED n from 1 to 4, the block start is 2 + 7 × (n −
                /// 1), giving 2, 9, 16 and 23. For example, LED3Current = 2 + 7 × 2 + 2 = 18, which
                /// matches the field below.
                /// </summary>
                public static uint LED1CurrentMin = 2;
                public static uint LED1CurrentMax = 3;
                public static uint LED1Current = 4;
                public static uint LED1Wavelength = 5;
                public static uint LED1State = 6;
                public static uint LED1Lifetime = 7;
                public static uint LED1MaximumLifetime = 8;
                /// <summary>
                /// LED2 occupies 9 to 15, directly after LED1MaximumLifetime at 8.
                /// </summary>
                public static uint LED2CurrentMin = 9;
                public static uint LED2CurrentMax = 10;
                public static uint LED2Current = 11;
                public static uint LED2Wavelength = 12;
                public static uint LED2State = 13;
                public static uint LED2Lifetime = 14;
                public static uint LED2MaximumLifetime = 15;
                /// <summary>
                /// LED3 occupies 16 to 22, with Current at offset 2 giving 18.
                /// </summary>
                public static uint LED3CurrentMin = 16;
                public static uint LED3CurrentMax = 17;
                public static uint LED3Current = 18;
                public static uint LED3Wavelength = 19;
                public static uint LED3State = 20;
                public static uint LED3Lifetime = 21;
                public static uint LED3MaximumLifetime = 22;
                /// <summary>
                /// LED4 occupies 23 to 29; 29 is the last LED number before the lamp entries begin
                /// at 30.
                /// </summary>
                public static uint LED4CurrentMin = 23;
                public static uint LED4CurrentMax = 24;
                public static uint LED4Current = 25;
                public static uint LED4Wavelength = 26;
                public static uint LED4State = 27;
                public static uint LED4Lifetime = 28;
                public static uint LED4MaximumLifetime = 29;
                /// <summary>
                /// The lamp and board entries fill 30 to 36 without gaps, from LampVoltageMin up to
                /// MaxTemperatureSeen.
                /// </summary>
                public static uint LampVoltageMin = 30;
                public static uint LampVoltageMax = 31;
                public static uint LampVoltage = 32;
                public static uint LampState = 33;
                public static uint Lamp1Lifetime = 34;
                public static uint PCB_Serial_No = 35;
                public static uint MaxTemperatureSeen = 36;
                /// <summary>
                /// Lamp2Lifetime is 39, so 37 and 38 are unassigned in this class; they have no
                /// name, label or table key.
                /// </summary>
                public static uint Lamp2Lifetime = 39;
                /// <summary>
                /// LED5 to LED8 restart the seven-number pattern at 50, which leaves 40 to 49
                /// unassigned. For n from 5 to 8, the block start is 50 + 7 × (n − 5), giving 50,
                /// 57, 64 and 71. For example, LED7Current = 50 + 7 × 2 + 2 = 66.
                /// </summary>
                public static uint LED5CurrentMin = 50;
                public static uint LED5CurrentMax = 51;
                public static uint LED5Current = 52;
                public static uint LED5Wavelength = 53;
                public static uint LED5State = 54;
                public static uint LED5Lifetime = 55;
                public static uint LED5MaximumLifetime = 56;
                /// <summary>
                /// LED6 occupies 57 to 63, directly after LED5MaximumLifetime at 56.
                /// </summary>
                public static uint LED6CurrentMin = 57;
                public static uint LED6CurrentMax = 58;
                public static uint LED6Current = 59;
                public static uint LED6Wavelength = 60;
                public static uint LED6State = 61;
                public static uint LED6Lifetime = 62;
                public static uint LED6MaximumLifetime = 63;
                /// <summary>
                /// LED7 occupies 64 to 70.
                /// </summary>
                public static uint LED7CurrentMin = 64;
                public static uint LED7CurrentMax = 65;
                public static uint LED7Current = 66;
                public static uint LED7Wavelength = 67;
                public static uint LED7State = 68;
                public static uint LED7Lifetime = 69;
                public static uint LED7MaximumLifetime = 70;
                /// <summary>
                /// LED8 occupies 71 to 77; 77 is the highest ordinary entry number in this class.
                /// </summary>
                public static uint LED8CurrentMin = 71;
                public static uint LED8CurrentMax = 72;
                public static uint LED8Current = 73;
                public static uint LED8Wavelength = 74;
                public static uint LED8State = 75;
                public static uint LED8Lifetime = 76;
                public static uint LED8MaximumLifetime = 77;
                
                /// <summary>
                /// 0xFFFF_FFFF is uint.MaxValue; it has no property name, no label and no key in
                /// the lookup table.
                /// </summary>
                public static uint BroadcastAllEntryNumber = 0xffff_ffff;
            }

            public class EntityPropertyName
            {
                /// <summary>
                /// Covers all 65 ordinary entries, leaving out only BroadcastAllEntryNumber. Each
                /// name is computed once, when this class is first accessed, by calling
                /// GetEntityPropertyName on ServiceIds.Led (0x0011) with the entry number.
                /// </summary>
                public static string MemorySize = ServiceIds.Led.GetEntityPropertyName(Entry.MemorySize);
                public static string LED1CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED1CurrentMin);
                public static string LED1CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED1CurrentMax);
                public static string LED1Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED1Current);
                public static string LED1Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED1Wavelength);
                public static string LED1State = ServiceIds.Led.GetEntityPropertyName(Entry.LED1State);
                public static string LED1Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED1Lifetime);
                public static string LED1MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED1MaximumLifetime);
                public static string LED2CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED2CurrentMin);
                public static string LED2CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED2CurrentMax);
                public static string LED2Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED2Current);
                public static string LED2Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED2Wavelength);
                public static string LED2State = ServiceIds.Led.GetEntityPropertyName(Entry.LED2State);
                public static string LED2Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED2Lifetime);
                public static string LED2MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED2MaximumLifetime);
                public static string LED3CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED3CurrentMin);
                public static string LED3CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED3CurrentMax);
                public static string LED3Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED3Current);
                public static string LED3Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED3Wavelength);
                public static string LED3State = ServiceIds.Led.GetEntityPropertyName(Entry.LED3State);
                public static string LED3Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED3Lifetime);
                public static string LED3MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED3MaximumLifetime);
                public static string LED4CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED4CurrentMin);
                public static string LED4CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED4CurrentMax);
                public static string LED4Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED4Current);
                public static string LED4Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED4Wavelength);
                public static string LED4State = ServiceIds.Led.GetEntityPropertyName(Entry.LED4State);
                public static string LED4Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED4Lifetime);
                public static string LED4MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED4MaximumLifetime);
                public static string LampVoltageMin = ServiceIds.Led.GetEntityPropertyName(Entry.LampVoltageMin);
                public static string LampVoltageMax = ServiceIds.Led.GetEntityPropertyName(Entry.LampVoltageMax);
                public static string LampVoltage = ServiceIds.Led.GetEntityPropertyName(Entry.LampVoltage);
                public static string LampState = ServiceIds.Led.GetEntityPropertyName(Entry.LampState);
                public static string Lamp1Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.Lamp1Lifetime);
                /// <summary>
                /// Listed before PCB_Serial_No although its number, 39, is higher. The order here
                /// does not matter, because each field reads its own Entry value and none reads
                /// another name.
                /// </summary>
                public static string Lamp2Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.Lamp2Lifetime);
                public static string PCB_Serial_No = ServiceIds.Led.GetEntityPropertyName(Entry.PCB_Serial_No);
                public static string MaxTemperatureSeen = ServiceIds.Led.GetEntityPropertyName(Entry.MaxTemperatureSeen);
                /// <summary>
                /// The LED5 to LED8 names carry no spare-lamp suffix; only the display labels do.
                /// </summary>
                public static string LED5CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED5CurrentMin);
                public static string LED5CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED5CurrentMax);
                public static string LED5Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED5Current);
                public static string LED5Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED5Wavelength);
                public static string LED5State = ServiceIds.Led.GetEntityPropertyName(Entry.LED5State);
                public static string LED5Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED5Lifetime);
                public static string LED5MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED5MaximumLifetime);
                public static string LED6CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED6CurrentMin);
                public static string LED6CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED6CurrentMax);
                public static string LED6Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED6Current);
                public static string LED6Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED6Wavelength);
                public static string LED6State = ServiceIds.Led.GetEntityPropertyName(Entry.LED6State);
                public static string LED6Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED6Lifetime);
                public static string LED6MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED6MaximumLifetime);
                public static string LED7CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED7CurrentMin);
                public static string LED7CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED7CurrentMax);
                public static string LED7Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED7Current);
                public static string LED7Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED7Wavelength);
                public static string LED7State = ServiceIds.Led.GetEntityPropertyName(Entry.LED7State);
                public static string LED7Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED7Lifetime);
                public static string LED7MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED7MaximumLifetime);
                public static string LED8CurrentMin = ServiceIds.Led.GetEntityPropertyName(Entry.LED8CurrentMin);
                public static string LED8CurrentMax = ServiceIds.Led.GetEntityPropertyName(Entry.LED8CurrentMax);
                public static string LED8Current = ServiceIds.Led.GetEntityPropertyName(Entry.LED8Current);
                public static string LED8Wavelength = ServiceIds.Led.GetEntityPropertyName(Entry.LED8Wavelength);
                public static string LED8State = ServiceIds.Led.GetEntityPropertyName(Entry.LED8State);
                public static string LED8Lifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED8Lifetime);
                public static string LED8MaximumLifetime = ServiceIds.Led.GetEntityPropertyName(Entry.LED8MaximumLifetime);
            }

            public class EntityPropertyDisplayName
            {
                /// <summary>
                /// Each label is the bare name of the matching Entry field, for example
                /// "LED1Wavelength". Unlike the property names, these labels do not involve the
                /// service id.
                /// </summary>
                public static string MemorySize = nameof(Entry.MemorySize);
                public static string LED1CurrentMin = nameof(Entry.LED1CurrentMin);
                public static string LED1CurrentMax = nameof(Entry.LED1CurrentMax);
                public static string LED1Current = nameof(Entry.LED1Current);
                public static string LED1Wavelength = nameof(Entry.LED1Wavelength);
                public static string LED1State = nameof(Entry.LED1State);
                public static string LED1Lifetime = nameof(Entry.LED1Lifetime);
                public static string LED1MaximumLifetime = nameof(Entry.LED1MaximumLifetime);
                public static string LED2CurrentMin = nameof(Entry.LED2CurrentMin);
                public static string LED2CurrentMax = nameof(Entry.LED2CurrentMax);
                public static string LED2Current = nameof(Entry.LED2Current);
                public static string LED2Wavelength = nameof(Entry.LED2Wavelength);
                public static string LED2State = nameof(Entry.LED2State);
                public static string LED2Lifetime = nameof(Entry.LED2Lifetime);
                public static string LED2MaximumLifetime = nameof(Entry.LED2MaximumLifetime);
                public static string LED3CurrentMin = nameof(Entry.LED3CurrentMin);
                public static string LED3CurrentMax = nameof(Entry.LED3CurrentMax);
                public static string LED3Current = nameof(Entry.LED3Current);
                public static string LED3Wavelength = nameof(Entry.LED3Wavelength);
                public static string LED3State = nameof(Entry.LED3State);
                public static string LED3Lifetime = nameof(Entry.LED3Lifetime);
                public static string LED3MaximumLifetime = nameof(Entry.LED3MaximumLifetime);
                public static string LED4CurrentMin = nameof(Entry.LED4CurrentMin);
                public static string LED4CurrentMax = nameof(Entry.LED4CurrentMax);
                public static string LED4Current = nameof(Entry.LED4Current);
                public static string LED4Wavelength = nameof(Entry.LED4Wavelength);
                public static string LED4State = nameof(Entry.LED4State);
                public static string LED4Lifetime = nameof(Entry.LED4Lifetime);
                public static string LED4MaximumLifetime = nameof(Entry.LED4MaximumLifetime);
                public static string LampVoltageMin = nameof(Entry.LampVoltageMin);
                public static string LampVoltageMax = nameof(Entry.LampVoltageMax);
                public static string LampVoltage = nameof(Entry.LampVoltage);
                public static string LampState = nameof(Entry.LampState);
                public static string Lamp1Lifetime = nameof(Entry.Lamp1Lifetime);
                public static string Lamp2Lifetime = nameof(Entry.Lamp2Lifetime);
                public static string PCB_Serial_No = nameof(Entry.PCB_Serial_No);
                public static string MaxTemperatureSeen = nameof(Entry.MaxTemperatureSeen);
                /// <summary>
                /// Only the CurrentMin label of LED5 to LED8 gets a suffix, so this one reads
                /// "LED5CurrentMin (Spare lamp LED1)", while LED5CurrentMax and the rest keep the
                /// bare field name. The suffix number is n − 4, so 5 − 4 = 1.
                /// </summary>
                public static string LED5CurrentMin = nameof(Entry.LED5CurrentMin) + " (Spare lamp LED1)";
                public static string LED5CurrentMax = nameof(Entry.LED5CurrentMax);
                public static string LED5Current = nameof(Entry.LED5Current);
                public static string LED5Wavelength = nameof(Entry.LED5Wavelength);
                public static string LED5State = nameof(Entry.LED5State);
                public static string LED5Lifetime = nameof(Entry.LED5Lifetime);
                public static string LED5MaximumLifetime = nameof(Entry.LED5MaximumLifetime);
                /// <summary>
                /// The same suffix rule gives 6 − 4 = 2, so this label is "LED6CurrentMin (Spare
                /// lamp LED2)".
                /// </summary>
                public static string LED6CurrentMin = nameof(Entry.LED6CurrentMin) + " (Spare lamp LED2)";
                public static string LED6CurrentMax = nameof(Entry.LED6CurrentMax);
                public static string LED6Current = nameof(Entry.LED6Current);
                public static string LED6Wavelength = nameof(Entry.LED6Wavelength);
                public static string LED6State = nameof(Entry.LED6State);
                public static string LED6Lifetime = nameof(Entry.LED6Lifetime);
                public static string LED6MaximumLifetime = nameof(Entry.LED6MaximumLifetime);
                /// <summary>
                /// 7 − 4 = 3, so this label is "LED7CurrentMin (Spare lamp LED3)".
                /// </summary>
                public static string LED7CurrentMin = nameof(Entry.LED7CurrentMin) + " (Spare lamp LED3)";
                public static string LED7CurrentMax = nameof(Entry.LED7CurrentMax);
                public static string LED7Current = nameof(Entry.LED7Current);
                public static string LED7Wavelength = nameof(Entry.LED7Wavelength);
                public static string LED7State = nameof(Entry.LED7State);
                public static string LED7Lifetime = nameof(Entry.LED7Lifetime);
                public static string LED7MaximumLifetime = nameof(Entry.LED7MaximumLifetime);
                /// <summary>
                /// 8 − 4 = 4, so this label is "LED8CurrentMin (Spare lamp LED4)".
                /// </summary>
                public static string LED8CurrentMin = nameof(Entry.LED8CurrentMin) + " (Spare lamp LED4)";
                public static string LED8CurrentMax = nameof(Entry.LED8CurrentMax);
                public static string LED8Current = nameof(Entry.LED8Current);
                public static string LED8Wavelength = nameof(Entry.LED8Wavelength);
                public static string LED8State = nameof(Entry.LED8State);
                public static string LED8Lifetime = nameof(Entry.LED8Lifetime);
                public static string LED8MaximumLifetime = nameof(Entry.LED8MaximumLifetime);
            }

            /// <summary>
            /// Maps each of the 65 ordinary entry numbers to its label. The collection initializer
            /// calls Add for each pair, so two Entry fields given the same number would throw
            /// ArgumentException while LedDataDefinitions is type-initialized, and that surfaces as
            /// a TypeInitializationException on first use. BroadcastAllEntryNumber and the
            /// unassigned numbers 37, 38 and 40 to 49 have no key, so indexing with them throws
            /// KeyNotFoundException, while TryGetValue returns false. Because of the spare-lamp
            /// suffix, key 50 returns "LED5CurrentMin (Spare lamp LED1)" rather than the bare field
            /// name.
            /// </summary>
            public static readonly Dictionary<uint, string> EntryNumberToDisplayNameLookupTable = new Dictionary<uint, string>
            {
                { Entry.MemorySize , EntityPropertyDisplayName.MemorySize } ,
                { Entry.LED1CurrentMin , EntityPropertyDisplayName.LED1CurrentMin } ,
                { Entry.LED1CurrentMax , EntityPropertyDisplayName.LED1CurrentMax } ,
                { Entry.LED1Current , EntityPropertyDisplayName.LED1Current } ,
                { Entry.LED1Wavelength , EntityPropertyDisplayName.LED1Wavelength } ,
                { Entry.LED1State , EntityPropertyDisplayName.LED1State } ,
                { Entry.LED1Lifetime ,EntityPropertyDisplayName.LED1Lifetime  } ,
                { Entry.LED1MaximumLifetime , EntityPropertyDisplayName.LED1MaximumLifetime} ,
                { Entry.LED2CurrentMin , EntityPropertyDisplayName.LED2CurrentMin } ,
                { Entry.LED2CurrentMax , EntityPropertyDisplayName.LED2CurrentMax },
                { Entry.LED2Current , EntityPropertyDisplayName.LED2Current },
                { Entry.LED2Wavelength , EntityPropertyDisplayName.LED2Wavelength },
                { Entry.LED2State , EntityPropertyDisplayName.LED2State },
                { Entry.LED2Lifetime , EntityPropertyDisplayName.LED2Lifetime },
                { Entry.LED2MaximumLifetime , EntityPropertyDisplayName.LED2MaximumLifetime },
                { Entry.LED3CurrentMin , EntityPropertyDisplayName.LED3CurrentMin },
                { Entry.LED3CurrentMax , EntityPropertyDisplayName.LED3CurrentMax },
                { Entry.LED3Current , EntityPropertyDisplayName.LED3Current },
                { Entry.LED3Wavelength , EntityPropertyDisplayName.LED3Wavelength },
                { Entry.LED3State , EntityPropertyDisplayName.LED3State },
                { Entry.LED3Lifetime , EntityPropertyDisplayName.LED3Lifetime },
                { Entry.LED3MaximumLifetime , EntityPropertyDisplayName.LED3MaximumLifetime },
                { Entry.LED4CurrentMin , EntityPropertyDisplayName.LED4CurrentMin },
                { Entry.LED4CurrentMax , EntityPropertyDisplayName.LED4CurrentMax },
                { Entry.LED4Current , EntityPropertyDisplayName.LED4Current },
                { Entry.LED4Wavelength , EntityPropertyDisplayName.LED4Wavelength },
                { Entry.LED4State , EntityPropertyDisplayName.LED4State },
                { Entry.LED4Lifetime , EntityPropertyDisplayName.LED4Lifetime },
                { Entry.LED4MaximumLifetime , EntityPropertyDisplayName.LED4MaximumLifetime },
                { Entry.LampVoltageMin , EntityPropertyDisplayName.LampVoltageMin },
                { Entry.LampVoltageMax , EntityPropertyDisplayName.LampVoltageMax },
                { Entry.LampVoltage , EntityPropertyDisplayName.LampVoltage },
                { Entry.LampState , EntityPropertyDisplayName.LampState },
                { Entry.Lamp1Lifetime , EntityPropertyDisplayName.Lamp1Lifetime },
                { Entry.Lamp2Lifetime , EntityPropertyDisplayName.Lamp2Lifetime },
                { Entry.PCB_Serial_No , EntityPropertyDisplayName.PCB_Serial_No },
                { Entry.MaxTemperatureSeen , EntityPropertyDisplayName.MaxTemperatureSeen },
                { Entry.LED5CurrentMin , EntityPropertyDisplayName.LED5CurrentMin },
                { Entry.LED5CurrentMax , EntityPropertyDisplayName.LED5CurrentMax },
                { Entry.LED5Current , EntityPropertyDisplayName.LED5Current },
                { Entry.LED5Wavelength , EntityPropertyDisplayName.LED5Wavelength },
                { Entry.LED5State , EntityPropertyDisplayName.LED5State },
                { Entry.LED5Lifetime , EntityPropertyDisplayName.LED5Lifetime },
                { Entry.LED5MaximumLifetime , EntityPropertyDisplayName.LED5MaximumLifetime },
                { Entry.LED6CurrentMin , EntityPropertyDisplayName.LED6CurrentMin },
                { Entry.LED6CurrentMax , EntityPropertyDisplayName.LED6CurrentMax },
                { Entry.LED6Current , EntityPropertyDisplayName.LED6Current },
                { Entry.LED6Wavelength , EntityPropertyDisplayName.LED6Wavelength },
                { Entry.LED6State , EntityPropertyDisplayName.LED6State },
                { Entry.LED6Lifetime , EntityPropertyDisplayName.LED6Lifetime },
                { Entry.LED6MaximumLifetime , EntityPropertyDisplayName.LED6MaximumLifetime },
                { Entry.LED7CurrentMin , EntityPropertyDisplayName.LED7CurrentMin },
                { Entry.LED7CurrentMax , EntityPropertyDisplayName.LED7CurrentMax },
                { Entry.LED7Current , EntityPropertyDisplayName.LED7Current },
                { Entry.LED7Wavelength , EntityPropertyDisplayName.LED7Wavelength },
                { Entry.LED7State , EntityPropertyDisplayName.LED7State },
                { Entry.LED7Lifetime , EntityPropertyDisplayName.LED7Lifetime },
                { Entry.LED7MaximumLifetime , EntityPropertyDisplayName.LED7MaximumLifetime },
                { Entry.LED8CurrentMin , EntityPropertyDisplayName.LED8CurrentMin },
                { Entry.LED8CurrentMax , EntityPropertyDisplayName.LED8CurrentMax },
                { Entry.LED8Current , EntityPropertyDisplayName.LED8Current },
                { Entry.LED8Wavelength , EntityPropertyDisplayName.LED8Wavelength },
                { Entry.LED8State , EntityPropertyDisplayName.LED8State },
                { Entry.LED8Lifetime , EntityPropertyDisplayName.LED8Lifetime },
                { Entry.LED8MaximumLifetime , EntityPropertyDisplayName.LED8MaximumLifetime }
            };
        }
    }
}
