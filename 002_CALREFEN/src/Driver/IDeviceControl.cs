/*
 * Index-based control of a device's spectral modules, lamps and multiplexer motors. Each group has
 * a count getter (GetModuleNumb, GetLampNumb, GetMotorNumb), an accessor and an Init method. Every
 * other call takes the uint index of the module, lamp or motor it acts on.
 */
namespace CALREFEN.Driver
{
    public interface IDeviceControl
    {
        uint GetModuleNumb();

        ISpectralModule GetModule(uint index);

        void InitModule(uint index);

        // measurement functions
        double[] GetWavelength(uint index);

        /// <summary>
        /// SetIntegrationTimeMs and SetAverage return a value of the requested type instead of
        /// void.
        /// </summary>
        double SetIntegrationTimeMs(uint index, double integrationTime);

        double GetIntegrationTimeMs(uint index);

        uint SetAverage(uint index, uint average);

        uint GetAverage(uint index);

        void StartMeasurement(uint index);

        double[] GetMeasurementResult(uint index);

        double[][] GetMeasurementResultMatrix(uint index);

        void StopMeasurement(uint index);

        // lamps
        uint GetLampNumb();

        ISpectralContinuousLampControl GetContinousLamp(uint index);

        void InitLamp(uint index);

        bool SwitchLampOnOff(uint index, bool on);

        // multiplexer
        uint GetMotorNumb();

        ISpectralMultiplexerControl GetMultiplexer(uint index);

        void InitMotor(uint index);

        /// <summary>
        /// Motor calls work on two scales: whole positions as uint and raw increments as int,
        /// linked by GetIncrementsForPosition and SaveIncrementsForPosition.
        /// </summary>
        uint GetCurrentPosition(uint index);

        uint DriveToPosition(uint index, uint position);

        string GetSerialNoA8A10(uint index);

        string GetSapNoA8A10(uint index);

        int GetMaxIncrement(uint index);

        int GetCurrentIncrement(uint index);

        int DriveToIncrement(uint index, int increment);

        int GetIncrementsForPosition(uint index, uint position, bool factoryDefault);

        void SaveIncrementsForPosition(uint index, uint position, int increment, bool persist, bool factoryDefault);

        bool FindZeroIncrement(uint index);

        void SetLockState(uint index, bool on);

        bool GetCurrentLockState(uint index);
    }
}
