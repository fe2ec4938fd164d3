using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    /// <summary>
    /// Get/Set the height of a garmerio measurement box.
    /// </summary>
    [Command("OptoMeasBoxHeightCmd", "OptoMeasBoxHeightCmd", "Garmerio", "Gets or sets the height of the measurement box as weight factor.")]
    public class OptoMeasBoxHeightCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the height as weight factor in percent.
        /// EL-12623 Höhe Messbox:
        /// <para>Die an den Spektrometer übergebene %-Angabe (10%) ist ein Gewichtungsfaktor für den Binary-Wert, der
        /// im SpectrumTransformer (DSP-Code) in einen neuen Binary-Wert umgerechnet wird. 
        /// Hierbei wird wie folgt gerechnet: Neuer Binary-Wert = Binary-Wert * Faktor</para>
        /// </summary>
        [Property("HeightInPercent", "HeightInPercent", "Parameter", "Gets or sets the height of the measurement box as weight factor with resulting height = value * maximum energy / 100")]
        public float? HeightInPercent { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptoMeasBoxHeightCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x97;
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
            // The percent is scaled by 100; a null value means 1.0, which sends 100. For example,
            // 10 % sends 1000. Values above 655.35 throw OverflowException.
            var ui16scans = Convert.ToUInt16(HeightInPercent.GetValueOrDefault(1.0f) * 100);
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

            // The value is divided by 100 in float arithmetic, so 1000 reads back as 10.0.
            HeightInPercent = BitConverter.ToUInt16(dcp.Data, 0);
            HeightInPercent = HeightInPercent/100;
            _dataReceivingFinished.Set();
        }
    }
}
