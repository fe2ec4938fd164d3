/*
 * Flags enum of reference problems, each a separate bit in a uint, so several can be combined.
 * Zero means no problem. The low bits follow the internal, external minimum, external maximum
 * order in each group: missing, unsafe, too old and invalid. The top three bits mark the whole
 * reference as invalid, unsafe or out of tolerance. For example, 0x00000011 is
 * Reference_MissingInternal | Reference_UnsafeInternal.
 */
namespace CALREFEN.Driver.Constants
{
    using System;
    using System.ComponentModel;

    [Flags]
    public enum ReferenceStatusFlags : uint
    {
        /// <summary>
        /// Zero has no bits, so HasFlag with this value is true for any value; compare the whole
        /// value with it instead.
        /// </summary>
        [Description("Reference ok")]
        Reference_Ok = 0x00000000,

        // No flag raised, as the programs name it.
        [Description("Reference ok")]
        None = Reference_Ok,

        /// <summary>
        /// This is the highest bit of the uint, which is why the hex literal uses a digit separator
        /// like the other whole-reference bits.
        /// </summary>
        [Description("Reference invalid")]
        ReferenceInvalid = 0x8000_0000,

        /// <summary>
        /// Bits 0 to 2 are missing internal, external minimum and external maximum. The unsafe
        /// group starts at 0x10, the too-old group at 0x100 and the invalid group at 0x10000.
        /// </summary>
        [Description("Missing internal reference")]
        Reference_MissingInternal = 0x00000001,

        [Description("Missing external minimum reference")]
        Reference_MissingExternalMin = 0x00000002,

        [Description("Missing external maximum reference")]
        Reference_MissingExternalMax = 0x00000004,

        [Description("Unsafe internal reference")]
        Reference_UnsafeInternal = 0x00000010,

        [Description("Unsafe external minimum reference")]
        Reference_UnsafeExternalMin = 0x00000020,

        [Description("Unsafe external maximum reference")]
        Reference_UnsafeExternalMax = 0x00000040,

        [Description("Internal reference too old")]
        Reference_TooOldInternal = 0x00000100,

        [Description("External minimum reference too old")]
        Reference_TooOldExternalMin = 0x00000200,

        [Description("External maximum reference too old")]
        Reference_TooOldExternalMax = 0x00000400,

        [Description("Internal reference too new")]
        Reference_TooNewInternal = 0x00000800,

        [Description("Temperature drift of module or lamp")]
        Reference_TemperatureDrift = 0x00001000,

        [Description("Invalid internal reference")]
        Reference_InvalidInternal = 0x00010000,

        [Description("Invalid external minimum reference")]
        Reference_InvalidExternalMin = 0x00020000,

        [Description("Invalid external maximum reference")]
        Reference_InvalidExternalMax = 0x00040000,

        /// <summary>
        /// Current status of the references after a drift check, one bit per check level.
        /// </summary>
        [Description("Current status T21")]
        Reference_CurrentStatus_T21 = 0x00100000,

        [Description("Current status T33")]
        Reference_CurrentStatus_T33 = 0x00200000,

        [Description("Current status T99")]
        Reference_CurrentStatus_T99 = 0x00400000,

        /// <summary>
        /// Marks the whole reference as unsafe, like ReferenceInvalid does for invalid.
        /// </summary>
        [Description("Reference unsafe")]
        ReferenceUnsafe = 0x4000_0000,

        /// <summary>
        /// The reference lies outside its tolerance.
        /// </summary>
        [Description("Reference out of tolerance")]
        ReferenceOutOfTolerance = 0x2000_0000
    }
}
