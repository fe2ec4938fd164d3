using CALREFEN.Babel;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Represents a current range of a aignal conditioning clamp.
    /// Check user manual for the "Smart" clamps.
    /// </summary>
    public enum Beckhoff3681RangeCurrent
    {
        /// <summary>
        /// 0 to 10A.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_10A))]
        Range_10A,
        /// <summary>
        /// 0 to 1A.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_1A))]
        Range_1A,
        /// <summary>
        /// 0 to 100mA.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_100mA))]
        Range_100mA,
        /// <summary>
        /// Automatch range.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_Automatic))]
        Range_Auto
    }

    /// <summary>
    /// Represents a voltage range of a signal conditioning clamp. 
    /// Check user manual for the "Smart" clamps.
    /// </summary>
    public enum Beckhoff3681RangeVoltage
    {
        /// <summary>
        /// 0 to 300V.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_300V))]
        Range_300V,
        /// <summary>
        /// 0 to 30V.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_30V))]
        Range_30V,
        /// <summary>
        /// 0 to 3V.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_3V))]
        Range_3V,
        /// <summary>
        /// 0 to 300mV.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_300mV))]
        Range_300mV,
        /// <summary>
        /// Automatch range.
        /// </summary>
        [LocalizedDescription(nameof(Strings.Beckhoff_Automatic))]
        Range_Auto
    }

    /// <summary>
    /// Represents AC/DC setting of signal condition clamps. 
    /// Check user manual for the "Smart" clamps.
    /// </summary>
    public enum BeckhoffAcDc
    {
        /// <summary>
        /// DC.
        /// </summary>
        [LocalizedDescription("DC")]
        DC,
        /// <summary>
        /// AC.
        /// </summary>
        [LocalizedDescription("AC")]
        AC
    }

    /// <summary>
    /// Represents the current unit.
    /// </summary>
    public enum CurrentUnit
    {
        /// <summary>
        /// Unlike the clamp range enums above, these values are explicit. The range enums follow
        /// declaration order: Range_10A is 0 and Range_Auto is 3 for current, and Range_Auto is 4
        /// for voltage. Reordering those members changes their values, but reordering these does
        /// not.
        /// </summary>
        Ampere = 0,
        /// <summary>
        /// A MilliAmpere value is a thousandth of an Ampere value, so 250 mA equals 0.25 A.
        /// </summary>
        MilliAmpere = 1
    }

    /// <summary>
    /// Represents the voltage unit.
    /// </summary>
    public enum VoltageUnit
    {
        /// <summary>
        /// Volt.
        /// </summary>
        Volt = 0,
        /// <summary>
        /// Milivolt.
        /// </summary>
        MilliVolt = 1,
        /// <summary>
        /// Microvolt.
        /// </summary>
        MicroVolt = 2
    }
}
