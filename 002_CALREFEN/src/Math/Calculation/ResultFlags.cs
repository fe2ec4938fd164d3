using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Flags describing the origin of a Result and its reliability.
    /// </summary>
    [DataContract]
    [Flags]
    public enum ResultFlags
    {
        /// <summary>
        /// No flags.
        /// </summary>
        [EnumMember(Value = "ResultFlags_None")]
        [XmlEnum(Name = "ResultFlags_None")]
        None = 0x0,

        /// <summary>
        /// The Result has been simulated and does not represent actual data.
        /// </summary>
        [EnumMember(Value = "ResultFlags_Simulated")]
        [XmlEnum(Name = "ResultFlags_Simulated")]
        Simulated = 0x1,

        /// <summary>
        /// The Result is considered unsafe when being used in calculations.
        /// </summary>
        [EnumMember(Value = "ResultFlags_Unsafe")]
        [XmlEnum(Name = "ResultFlags_Unsafe")]
        Unsafe = 0x2,

        /// <summary>
        /// The Result is to be considered invalid.
        /// </summary>
        [EnumMember(Value = "ResultFlags_Invalid")]
        [XmlEnum(Name = "ResultFlags_Invalid")]
        Invalid = 0x4,

        /// <summary>
        /// The result comes from simulated data.
        /// </summary>
        [EnumMember(Value = "ResultFlags_InputSimulated")]
        [XmlEnum(Name = "ResultFlags_InputSimulated")]
        InputSimulated = 0x100,

        /// <summary>
        /// The used input results are flagged as unsafe.
        /// </summary>
        [EnumMember(Value = "ResultFlags_InputUnsafe")]
        [XmlEnum(Name = "ResultFlags_InputUnsafe")]
        InputUnsafe = 0x200,

        /// <summary>
        /// The used input results are flagged as invalid.
        /// </summary>
        [EnumMember(Value = "ResultFlags_InputInvalid")]
        [XmlEnum(Name = "ResultFlags_InputInvalid")]
        InputInvalid = 0x400,

        /// <summary>
        /// The result was changed by hand.
        /// </summary>
        [EnumMember(Value = "ResultFlags_Manipulated")]
        [XmlEnum(Name = "ResultFlags_Manipulated")]
        Manipulated = 0x8,

        /// <summary>
        /// The value is saturated, or not a number.
        /// </summary>
        [EnumMember(Value = "ResultFlags_Saturated")]
        [XmlEnum(Name = "ResultFlags_Saturated")]
        Saturated = 0x10,

        /// <summary>
        /// NaN has its own bit, 0x20. Own-result bits sit in the low byte, and each Input flag is
        /// its own flag shifted left by 8, e.g. Unsafe 0x2 becomes InputUnsafe 0x200.
        /// </summary>
        [EnumMember(Value = "ResultFlags_NaN")]
        [XmlEnum(Name = "ResultFlags_NaN")]
        NaN = 0x20,

        // Names the views use for the flags above.
        IsSimulated = Simulated,
        /// <summary>
        /// Aliases share a bit, so HasFlag(IsSimulated) and HasFlag(Simulated) test the same thing,
        /// and ToString may print either name.
        /// </summary>
        SimulatedValue = Simulated,
        IsUnsafe = Unsafe,
        IsInvalid = Invalid,
        HasUnsafeInputs = InputUnsafe,
        /// <summary>
        /// Aliases have no EnumMember, so the data contract only knows the ResultFlags_ strings.
        /// </summary>
        HasInvalidInputs = InputInvalid
    }
}
