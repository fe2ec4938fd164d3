/*
 * Every property has a private setter and there is no constructor, so instances are filled only
 * when a DataContract serializer reads them from the wire, as RalsaRoAPIClient does for
 * GetCalibrations. The DataMember names fix the JSON keys. A property can be renamed in C# without
 * changing the wire format, but changing a Name string breaks compatibility with the device. The
 * type carries no logic; it only gives the ICalibrationDescription members their serialization
 * mapping.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// The wire form of a calibration the device holds, as returned by GetCalibrations.
    /// </summary>
    [DataContract(Name = "CalibrationDescription", Namespace = RalsaRoAPIConstants.Namespace)]
    public class CalibrationDescription : ICalibrationDescription
    {
        /// <summary>
        /// This is the identifier that CalculationRequest.Calibrations lists and
        /// CalculationResponse.CalculatedValues uses as its key, so it links a calculated value
        /// back to this description.
        /// </summary>
        [DataMember(Name = "UniqueID")]
        public Guid UniqueID { get; private set; }

        [DataMember(Name = "ProductID")]
        public string ProductID { get; private set; }

        [DataMember(Name = "FileID")]
        public int FileID { get; private set; }

        [DataMember(Name = "CalibrationID")]
        public int CalibrationID { get; private set; }

        [DataMember(Name = "ModelDate")]
        public DateTime ModelDate { get; private set; }

        [DataMember(Name = "BundleID")]
        public int BundleID { get; private set; }

        [DataMember(Name = "BundleName")]
        public string BundleName { get; private set; }

        [DataMember(Name = "MaterialType")]
        public string MaterialType { get; private set; }

        [DataMember(Name = "MaterialTypeID")]
        public int MaterialTypeID { get; private set; }

        [DataMember(Name = "CropID")]
        public int CropID { get; private set; }

        [DataMember(Name = "ConstituentID")]
        public int ConstituentID { get; private set; }

        [DataMember(Name = "CompanyID")]
        public int CompanyID { get; private set; }

        [DataMember(Name = "Company")]
        public string Company { get; private set; }

        [DataMember(Name = "DemoTime")]
        public TimeSpan DemoTime { get; private set; }

        [DataMember(Name = "IsActive")]
        public bool IsActive { get; private set; }

        [DataMember(Name = "IsDemo")]
        public bool IsDemo { get; private set; }

        [DataMember(Name = "IsCustom")]
        public bool IsCustom { get; private set; }

        [DataMember(Name = "IsRemovable")]
        public bool IsRemovable { get; private set; }

        /// <summary>
        /// This uses the same SpectralNormalization type that keys the measured values in a
        /// MeasurementResponse.
        /// </summary>
        [DataMember(Name = "Normalization")]
        public SpectralNormalization Normalization { get; private set; }

        [DataMember(Name = "Base")]
        public CalibrationValueType Base { get; private set; }
    }
}
