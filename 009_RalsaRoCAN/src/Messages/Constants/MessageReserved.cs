namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Bulb status (2bits).
    /// </summary>
    enum bulbstatus
    {
        /// <summary>
        /// Zero is Default rather than OK, so a field left at zero does not read as a working bulb.
        /// </summary>
        Default = 0,
        OK = 1,
        defect = 2,
        reserved = 3
    }

    /// <summary>
    /// Status what kind of saving calibration in bytecode is planned.
    /// </summary>
    public enum calibrationstatus
    {
        /// <summary>
        /// Two-bit field; every value from 0 to 3 has a name, so any decoded pair of bits maps to a
        /// member.
        /// </summary>
        notactive = 0,
        request_active = 1,
        reserved = 2,
        active = 3
    }

    /// <summary>
    /// Status request or response for the current calibration.
    /// </summary>
    public enum currentcalibrationrequest
    {
        /// <summary>
        /// Only 1 and 2 are in use; 0 and 3 are reserved, so neither means request or response.
        /// </summary>
        reserved1 = 0,
        request = 1,
        response = 2,
        reserved2 = 3
    }

    /// <summary>
    /// Communication error status (2bits).
    /// </summary>
    enum diodearraycommunicationerror
    {
        /// <summary>
        /// Zero is Default, not noerror; no error is reported only by an explicit 1.
        /// </summary>
        Default = 0,
        noerror = 1,
        error = 2,
        reserved = 3
    }

    /// <summary>
    /// Download check (2bits).
    /// </summary>
    enum downloadcheck
    {
        /// <summary>
        /// Zero and 3 are reserved, so only 1 and 2 report a download result.
        /// </summary>
        reserved1 = 0,
        downloadcomplete = 1,
        donwloadfailed = 2,
        reserved2 = 3
    }

    /// <summary>
    /// compare with enum internalReference in Order Entry Protocoll.
    /// </summary>
    enum externalreferencemode
    {
        /// <summary>
        /// Values 1 and 2 are reserved here, unlike the internal reference mode, where they mean
        /// white and black.
        /// </summary>
        off = 0,
        reserved1 = 1,
        reserved2 = 2,
        failure = 3
    }

    /// <summary>
    /// Enum for format of gps date (2bits).
    /// </summary>
    enum gpsdate
    {
        nonISO = 0,
        ISO = 1,
        reserved1 = 2,
        reserved2 = 3
    }

    /// <summary>
    /// Status of gps. (2bits).
    /// </summary>
    enum gpsstatus
    {
        /// <summary>
        /// Values rise with progress: none, detected, then time synchronised.
        /// </summary>
        noGPS = 0,
        GPSdetected = 1,
        Timesynchronized = 2,
        reserved = 3
    }

    /// <summary>
    /// Enum for StatusCode in message internal Process Failure (2bits)
    /// </summary>
    enum internalprocessfailure
    {
        /// <summary>
        /// Zero is Default, so a cleared field reads as neither failure nor no failure.
        /// </summary>
        Default = 0,
        noFailure = 1,
        Failure = 2,
        reserved = 3
    }

    /// <summary>
    /// Internal reference in light beam active (2bits)
    /// </summary>
    enum internalreferenceinlightbeam
    {
        Default = 0,
        endpositionreached = 1,
        plateinrefmode = 2,
        reserved = 3
    }

    /// <summary>
    /// compare with enum internalReference in Order Entry Protocoll.
    /// </summary>
    enum internalreferencemode
    {
        /// <summary>
        /// Same numbers as the public InternalReferenceMode, so a cast between the two keeps the
        /// meaning.
        /// </summary>
        off = 0,
        white = 1,
        black = 2,
        failure = 3
    }

    /// <summary>
    /// Light source state (2bits)
    /// </summary>
    public enum lightsourcestate
    {
        /// <summary>
        /// Off is 0 here but 1 in the public LampState; a direct cast between the two swaps on and
        /// off.
        /// </summary>
        off = 0,
        on = 1,
        shortcircuit = 2,
        opencircuit = 3
    }

    /// <summary>
    /// compare with materielInformation in Order Entry Protocoll.
    /// </summary>
    enum materialinformation
    {
        nomaterial = 0,
        material = 1,
        reserved1 = 2,
        reserved2 = 3
    }

    /// <summary>
    /// Status of the measuring window (2bits).
    /// </summary>
    public enum measuringwindowstatus
    {
        /// <summary>
        /// A cleared field gives Default, not Ok.
        /// </summary>
        Default = 0,
        Ok = 1,
        failure = 2,
        reserved = 3
    }

    /// <summary>
    /// Defines the state of the reference measures
    /// </summary>
    enum referencestatus
    {
        /// <summary>
        /// Same numbers as ReferenceState; 3 is named Old there.
        /// </summary>
        notvalid = 0,
        valid = 1,
        expired = 2,
        oldvalid = 3
    }

    /// <summary>
    /// Shutdown state (2bits)
    /// </summary>
    enum sensorshutdown
    {
        /// <summary>
        /// Zero is Default; a shutdown is reported only by 2.
        /// </summary>
        Default = 0,
        noShutdown = 1,
        Shutdown = 2,
        reserved = 3
    }

    /// <summary>
    /// Define the validation status (2bits).
    /// </summary>
    enum validationstatus
    {
        /// <summary>
        /// Zero means invalid, so an all-zero field reads as not validated.
        /// </summary>
        invalid = 0,
        valid = 1,
        reserved1 = 2,
        reserved2 = 3
    }
}
