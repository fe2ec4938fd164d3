using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Units can be addressed by index or by name; each name overload does the same as its index
    /// counterpart.
    /// </summary>
    public interface IUnitControl
    {
        /// <summary>
        /// Valid indices run from 0 to GetNumberOfUnits() - 1, in the order of GetUnitNames.
        /// </summary>
        int GetNumberOfUnits();
        string[] GetUnitNames();
        Data.UnitParameter GetUnitParameter(int index);
        Data.UnitParameter GetUnitParameter(string name);
        /// <summary>
        /// Only stores the parameter; ApplyParameter sends it to the unit.
        /// </summary>
        void SetUnitParameter(Data.UnitParameter unitParameter);
        /// <summary>
        /// Reads one scan of all channels of the unit.
        /// </summary>
        ChannelScan ReadUnit(int index);
        ChannelScan ReadUnit(string name);
        void ApplyParameter(int index);
        void ApplyParameter(string name);

        /// <summary>
        /// Linearly traverses along the integration times (from 0.006ms to 10000ms in PLC spectrometer systems at unit index 0)
        /// for the specified spectral type at unit index 0 until a global optimum is found, i.e. none of the next integration times
        /// result in overall smaller distance to the optimum and the experimental intensity is inside the tolerance inverval around
        /// the optimum. The traversal is performed in (increasing) steps half the distance between optimum and end of tolerance interval.
        /// <para>If during the determination of the integration time the current average or intervals change because of overflow
        /// or to low intensity, these parameters are also adapted intrinsically in the unit, which is then ready for measuring.</para>
        /// </summary>
        /// <param name="index">The unit's index</param>
        /// <param name="spectralType">spectral type</param>
        /// <param name="optimumWeight">relative optimum for integration time</param>
        /// <param name="toleranceWeight">relative tolerance for integration time</param>
        /// <param name="stepWidth">step width for integration time</param>
        /// <param name="timeoutInSeconds">timeout in seconds</param>
        /// <returns>int with follwing values: 0 - Success, measuring ready
        ///                                    1 - Timeout
        ///                                    2 - Teminate connection
        ///                                    3 - Overflow
        ///                                    4 - Too less intensity</returns>
        int DetermineIntegrationTime(int index, SpectralMeasurementChannelType spectralType, double optimumWeight, double toleranceWeight, double stepWidth, long timeoutInSeconds);
        
        /// <summary>
        /// Name overload of the index overload above; it returns the same codes, 0 to 4.
        /// </summary>
        int DetermineIntegrationTime(string name, SpectralMeasurementChannelType spectralType, double optimumWeight, double toleranceWeight, double stepWidth, long timeoutInSeconds);

        /// <summary>
        /// Same as first method with same name but uses the FACTORY_DEFAULT setting of CALREFEN for the optimal integration time and the tolerance interval,
        /// i.e. optimum = 0.85 and tolerance = 0.05. Device has to be connected.
        /// <para>This method adapts both, integration time and averages if parameters are invalid or values are not measurable with current configuration.</para>
        /// </summary>
        int DetermineIntegrationTime(int index, SpectralMeasurementChannelType spectralType, long timeoutInSeconds);
        
        /// <summary>
        /// Uses the same factory defaults as the index overload, optimum 0.85 and tolerance 0.05.
        /// </summary>
        int DetermineIntegrationTime(string name, SpectralMeasurementChannelType spectralType, long timeoutInSeconds);
 
        /// <summary>
        /// Returns the missing behavior to normalize data if any missing behavior is present for SS of given SU or an empty list.
        /// </summary>
        SpectralOperationBehavior[] MissingBehaviorsForNormalization(int index);
        
        /// <summary>
        /// An empty array means normalization can be done.
        /// </summary>
        SpectralOperationBehavior[] MissingBehaviorsForNormalization(string name);

        /// <summary>
        /// Loads references defined inside given oscx-file
        /// </summary>
        void LoadReferences(int index, string oscxFile);

        /// <summary>
        /// Loads references from an oscx file for the named unit.
        /// </summary>
        void LoadReferences(string name, string oscxFile);

        /// <summary>
        /// Saves references from given index as file
        /// </summary>
        void SaveReferences(int index, string oscxFile);

        /// <summary>
        /// Saves the named unit's references as an oscx file.
        /// </summary>
        void SaveReferences(string name, string oscxFile);

        /// <summary>
        /// Resets (clears) references for given index
        /// </summary>
        void ResetReferences(int index);

        /// <summary>
        /// Clears both manual and automatic references of the named unit.
        /// </summary>
        void ResetReferences(string name);
    }
}
