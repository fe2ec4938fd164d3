namespace CALREFEN.Driver.Data.PositioningSystem
{
    using CALREFEN.Math;
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Beta Presets are reused <see cref="Pattern"/> designs.
    /// Presets are something like templates for a hole pattern and can be loaded to aply them to the <see cref="Pattern"/>.
    /// </summary>
    [Serializable]
    [KnownType(typeof(QCustomPreset))]
    [KnownType(typeof(QLongitudinalPreset))]
    [KnownType(typeof(QSampleHolderPreset))]
    [KnownType(typeof(QOverrunPreset))]
    [KnownType(typeof(QVerticalPreset))]
    [KnownType(typeof(QZigZagPreset))]
    [KnownType(typeof(PClassicPreset))]
    [KnownType(typeof(PSequencePreset))]
    [KnownType(typeof(PLongScanPreset))]
    [KnownType(typeof(WebTimeIntervalPreset))]
    [KnownType(typeof(ConvertingVPreset))]
    [XmlInclude(typeof(QCustomPreset))]
    [XmlInclude(typeof(QLongitudinalPreset))]
    [XmlInclude(typeof(QSampleHolderPreset))]
    [XmlInclude(typeof(QOverrunPreset))]
    [XmlInclude(typeof(QVerticalPreset))]
    [XmlInclude(typeof(QZigZagPreset))]
    [XmlInclude(typeof(PClassicPreset))]
    [XmlInclude(typeof(PSequencePreset))]
    [XmlInclude(typeof(PLongScanPreset))]
    [XmlInclude(typeof(WebTimeIntervalPreset))]
    [XmlInclude(typeof(ConvertingVPreset))]
    public abstract class Preset
    {
        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public abstract Velocity GetConveyorSpeed();

        /// <summary>
        /// Gets the start side for the patterns of this preset.
        /// </summary>
        /// <returns>
        /// 0 = beam
        /// -1 = left
        /// 1 = right
        /// </returns>
        public abstract int GetStartSide();
        
        /// <summary>
        /// Preset name, which is separate from the type.
        /// </summary>
        public string Name { get; set; }

        public DistributionDefinition DistributionDefinition { get; set; }

        protected Preset()
        {
            // Every preset starts with an empty distribution definition, so Pattern can read point
            // definitions without a null check.
            this.DistributionDefinition = new DistributionDefinition();
        }
    }
}
