namespace CALREFEN.Driver.Data
{
    using CALREFEN.Composables;
    using CALREFEN.Driver.Constants;
    using System.Runtime.Serialization;

    /// <summary>
    /// Default layout is symmetric: detectors 1 and 4 sit at parallel -34, detectors 2 and 3 at
    /// +34, detectors 1 and 2 at orthogonal +55.2, detectors 3 and 4 at -55.2.
    /// </summary>
    public interface IGlassDetectorProperties
    {
        /// <summary>
        ///     Gets a value which indicates whether the unit has the optional glass detector mounted.
        /// </summary>
        [DataMember(Name = "HasGlassDetector")]
        [Property("HasGlassDetector", "Has Glass Detector", "Glass Detector",
            "Specifies whether the unit has the optional glass detector mounted.",
            SortOrder = 20)]
        bool HasGlassDetector { get; set; }

        /// <summary>
        ///     Gets a value which indicates the delay between the measurement trigger signal and the
        ///     receiving of glass (or gap) edge by the glass detectors.
        /// </summary>
        [DataMember(Name = "GlassDetectorDelay")]
        [Property("GlassDetectorDelay", "Glass Detector Delay", "Sizes and Offsets",
            "The delay in ms of the detectors", 0.0, SortOrder = 45)]
        double GlassDetectorDelay { get; set; }

        /// <summary>
        ///     Gets a value which indicates the diameter of one spot of the glass detector.
        /// </summary>
        [DataMember(Name = "GlassDetectorSpotDiameter")]
        [Property("GlassDetectorSpotDiameter", "Glass Detector Spot Diameter", "Sizes and Offsets",
            "Diameter in mm of the spot of one detector", 5.0,
            MinValue = 1, SortOrder = 45)]
        double GlassDetectorSpotDiameter { get; set; }

        /// <summary>
        ///     Gets a value which indicates the number of glass detectors. Default is four glass detectors,
        ///     originally it was one detector.
        /// </summary>
        [DataMember(Name = "GlassDetectorCount")]
        [Property("GlassDetectorCount", "Glass Detector Count", "Sizes and Offsets",
            "Number of glass detectors", 4, 0, 4, SortOrder = 45)]
        int GlassDetectorCount { get; set; }

        /// <summary>
        ///     Gets a value which indicates the parallel offset of the first glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector1ParallelOffset")]
        [Property("GlassDetector1ParallelOffset", "Glass Detector 1 Parallel Offset", "Sizes and Offsets",
            "GlassDetectorParallelOffset_Description", -34.0, SortOrder = 49)]
        double GlassDetector1ParallelOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the orthogonal offset of the first glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector1OrthogonalOffset")]
        [Property("GlassDetector1OrthogonalOffset", "Glass Detector 1 Orthogonal Offset", "Sizes and Offsets",
            "GlassDetectorOthogonalOffset_Description", 55.2, SortOrder = 49)]
        double GlassDetector1OrthogonalOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the parallel offset of the second glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector2ParallelOffset")]
        [Property("GlassDetector2ParallelOffset", "Glass Detector 2 Parallel Offset", "Sizes and Offsets",
            "GlassDetectorParallelOffset_Description", 34.0, SortOrder = 49)]
        double GlassDetector2ParallelOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the orthogonal offset of the second glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector2OrthogonalOffset")]
        [Property("GlassDetector2OrthogonalOffset", "Glass Detector 2 Orthogonal Offset", "Sizes and Offsets",
            "GlassDetectorOthogonalOffset_Description", 55.2, SortOrder = 49)]
        double GlassDetector2OrthogonalOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the parallel offset of the third glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector3ParallelOffset")]
        [Property("GlassDetector3ParallelOffset", "Glass Detector 3 Parallel Offset", "Sizes and Offsets",
            "GlassDetectorParallelOffset_Description", 34.0, SortOrder = 49)]
        double GlassDetector3ParallelOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the orthogonal offset of the third glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector3OrthogonalOffset")]
        [Property("GlassDetector3OrthogonalOffset", "Glass Detector 3 Orthogonal Offset", "Sizes and Offsets",
            "GlassDetectorOthogonalOffset_Description", -55.2, SortOrder = 49)]
        double GlassDetector3OrthogonalOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the parallel offset of the fourth glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector4ParallelOffset")]
        [Property("GlassDetector4ParallelOffset", "Glass Detector 4 Parallel Offset", "Sizes and Offsets",
            "GlassDetectorParallelOffset_Description", -34.0, SortOrder = 49)]
        double GlassDetector4ParallelOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the orthogonal offset of the fourth glass detector
        ///     relative to the measurement head.
        /// </summary>
        [DataMember(Name = "GlassDetector4OrthogonalOffset")]
        [Property("GlassDetector4OrthogonalOffset", "Glass Detector 4 Orthogonal Offset", "Sizes and Offsets",
            "GlassDetectorOthogonalOffset_Description", -55.2, SortOrder = 49)]
        double GlassDetector4OrthogonalOffset { get; set; }
    }
}
