namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// CAN message type of the PGN.
    /// </summary>
    public enum RalsaRoMessageType : byte
    {
        /// <summary>
        /// Request Device Activity
        /// </summary>
        Type10 = 0x0a,

        /// <summary>
        /// Sensor Control
        /// </summary>
        Type11 = 0x0b,

        /// <summary>
        /// Device Settings
        /// </summary>
        Type12 = 0x0c,

        /// <summary>
        /// Calibration
        /// </summary>
        Type13 = 0x0d,

        /// <summary>
        /// Hardware Information
        /// </summary>
        Type14 = 0x0e,

        /// <summary>
        /// Diagnostic Information
        /// </summary>
        Type15 = 0x0f,

        /// <summary>
        /// User Interface Settings
        /// </summary>
        Type16 = 16,

        /// <summary>
        /// External Reference
        /// </summary>
        Type17 = 17,


        /// <summary>
        /// Prediction
        /// </summary>
        Type40 = 40,

        /// <summary>
        /// Spectrum
        /// </summary>
        Type41 = 41,

        /// <summary>
        /// Device Status
        /// </summary>
        Type42 = 42,

        /// <summary>
        /// Sensor Status
        /// </summary>
        Type43 = 43,

        /// <summary>
        /// Sensor Calibration Information
        /// </summary>
        Type44 = 44,


        /// <summary>
        /// Address
        /// </summary>
        Type50 = 50,

        /// <summary>
        /// ComponentsIdentification
        /// </summary>
        Type51 = 51,


        /// <summary>
        /// Select Calibration
        /// </summary>
        Type80 = 80,

        /// <summary>
        /// Available Calibrations
        /// </summary>
        Type81 = 81,

        /// <summary>
        /// Identification Information
        /// </summary>
        Type82 = 82,


        /// <summary>
        /// Time & Date
        /// </summary>
        Type100 = 100,

        /// <summary>
        /// Temperature
        /// </summary>
        Type101 = 101
    }
}
