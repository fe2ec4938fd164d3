using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the minimum gap between reference and sample.
    /// </summary>
    [Command("OptoLevelDifferenceCmd", "OptoLevelDifferenceCmd", "Garmerio", "Get or set the gap reference/sample.")]
    public class OptoLevelDifferenceCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the minimum gap between reference and sample in percent.
        /// EL-12623 Minimaler Unterschied zwischen Referenz und Probe festlegen:
        /// <para>Die an den Spektrometer übergebene %-Angabe (18%) ist ein Gewichtungsfaktor für den 
        /// Binary-Wert, der im SpectrumTransformer (DSP-Code) in einen neuen Binary-Wert umgerechnet wird.
        /// Hierbei wird wie folgt gerechnet: Neuer Binary-Wert = Binary-Wert * Faktor</para>
        /// </summary>
        [Property("LevelDiffInPercent", "LevelDiffInPercent", "Parameter", "Gets or sets the gap reference/sample (value as weight factor in percent with resulting difference = value * maximum reference energy / 100).")]
        public float? LevelDiffInPercent { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoLevelDifferenceCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x9A;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Inserts the outgoing data into protocol.
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The percent is scaled by 100 and rounded by Convert.ToUInt16. For example, 4 gives
            // 400 and 18.5 gives 1850. Values above 655.35 throw OverflowException.
            var ui16scans = Convert.ToUInt16(LevelDiffInPercent.GetValueOrDefault(4)*100);
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(ui16scans) : new byte[0];
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The incoming device communication protocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // The scaling is undone in float arithmetic, so 400 reads back as 4.0 and two decimals
            // survive the round trip.
            LevelDiffInPercent = BitConverter.ToUInt16(dcp.Data, 0);
            LevelDiffInPercent = LevelDiffInPercent/100;
            _dataReceivingFinished.Set();
        }
    }
}
