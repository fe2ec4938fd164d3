using System;
namespace RalsaRo.CAN.Core
{
    /// <summary>
    /// Interface for a calibration description.
    /// </summary>
    public interface ICalibrationDescription
    {
        /// <summary>
        /// Unique ID of the calibration.
        /// </summary>
        Guid UniqueID { get; }

        /// <summary>
        /// File ID of the calibration.
        /// </summary>
        int FileID { get; }

        /// <summary>
        /// Date of the calibration model.
        /// </summary>
        DateTime ModelDate { get; }

        /// <summary>
        /// Defines if the calibration is an manure calibration.
        /// </summary>
        bool IsManure { get; }

        /// <summary>
        /// Defines if the calibration is an forage calibration.
        /// </summary>
        bool IsForage { get; }

        /// <summary>
        /// Defines if the calibration is an grain calibration.
        /// </summary>
        bool IsGrain { get; }
    }
}
