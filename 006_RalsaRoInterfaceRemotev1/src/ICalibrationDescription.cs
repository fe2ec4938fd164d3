/*
 * Read-only description of one calibration: identifiers, bundle, material, crop, constituent and
 * company data, demo time and state flags.
 */
using System;

namespace RalsaRo.Interface.Remote_v1
{
    public interface ICalibrationDescription
    {
        Guid UniqueID { get; }

        string ProductID { get; }

        int FileID { get; }

        int CalibrationID { get; }

        DateTime ModelDate { get; }

        int BundleID { get; }

        string BundleName { get; }

        string MaterialType { get; }

        int MaterialTypeID { get; }

        int CropID { get; }

        int ConstituentID { get; }

        int CompanyID { get; }

        string Company { get; }

        TimeSpan DemoTime { get; }

        bool IsActive { get; }

        bool IsDemo { get; }

        bool IsCustom { get; }

        bool IsRemovable { get; }

        /// <summary>
        /// Normalization and Base tie a calibration to the SpectralNormalization and
        /// CalibrationValueType enums, so the reported basis is either wet or dry.
        /// </summary>
        SpectralNormalization Normalization { get; }

        CalibrationValueType Base { get; }
    }
}
