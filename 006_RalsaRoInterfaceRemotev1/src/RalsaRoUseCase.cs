/*
 * Lists the use cases that scope measurement requests, responses and saved spectra, with
 * EnumMember values matching the declared order 0 to 5.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    public enum RalsaRoUseCase
    {
        [Description("Turntable")]
        [EnumMember(Value = "0")]
        Turntable,

        [Description("Manure")]
        [EnumMember(Value = "1")]
        Manure,

        [Description("ForageHarvester")]
        [EnumMember(Value = "2")]
        ForageHarvester,

        [Description("CombineHarvester")]
        [EnumMember(Value = "3")]
        CombineHarvester,

        /// <summary>
        /// Api is the value MeasurementRequest initializes UseCase to before its constructor
        /// assigns the argument.
        /// </summary>
        [Description("Api")]
        [EnumMember(Value = "4")]
        Api,

        [Description("TestCenter")]
        [EnumMember(Value = "5")]
        TestCenter
    }
}
