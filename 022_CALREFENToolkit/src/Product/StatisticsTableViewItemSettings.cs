/*
 * Holds the user-editable settings of a statistics table view item and produces copies of them.
 * Each property carries both DataContract and XML attributes, so it round-trips through either
 * serializer under the name given there. The ViewItemOption attributes list the values an editor
 * offers and mark options with GetData on change. The constructor sets defaults, and Clone copies
 * every value through an object initializer.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class StatisticsTableViewItemSettings : ViewItemSettingBase, ICloneable<StatisticsTableViewItemSettings>
    {
        /// <summary>
        /// Decimals starts at 2 through the constructor; its editor list runs from MinDecimals to
        /// MaxDecimals, 0 to 10 inclusive.
        /// </summary>
        public const int DefaultDecimals = 2;

        public const int MinDecimals = 0;

        public const int MaxDecimals = 10;

        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10})]
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        public int Decimals { get; set; }

        /// <summary>
        /// Only the Plate and Time clustering modes are offered; the option is flagged live-only
        /// and marked with GetData on change.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData, AvailableValues = new object[] {TrendClusteringMode.Plate, TrendClusteringMode.Time})]
        [DataMember(Name = "Clustering")]
        [XmlElement("Clustering")]
        public TrendClustering Clustering { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "ClusterNumber")]
        [XmlElement("ClusterNumber")]
        public ClusterNumber ClusterNumber { get; set; }

        /// <summary>
        /// Stored as "ValueKind", not the property name, so renaming MainValueKind keeps existing
        /// stored values readable, while changing these attribute names would not.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "ValueKind")]
        [XmlElement("ValueKind")]
        public StatisticsTableMainValueKind MainValueKind { get; set; }

        /// <summary>
        /// This flag and the three below default to true through property initializers when an
        /// instance is created with new.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowMinMax")]
        [XmlElement("ShowMinMax")]
        public bool ShowMinMax { get; set; } = true;

        [ViewItemOption]
        [DataMember(Name = "ShowNominal")]
        [XmlElement("ShowNominal")]
        public bool ShowNominal { get; set; } = true;

        [ViewItemOption]
        [DataMember(Name = "ShowColumnHeaders")]
        [XmlElement("ShowColumnHeaders")]
        public bool ShowColumnHeaders { get; set; } = true;

        [ViewItemOption]
        [DataMember(Name = "ShowRowHeaders")]
        [XmlElement("ShowRowHeaders")]
        public bool ShowRowHeaders { get; set; } = true;

        /// <summary>
        /// Clustering is created here so a new instance does not start with a null clustering;
        /// Clone's initializer overwrites both values, so a source with null Clustering yields a
        /// copy with null.
        /// </summary>
        public StatisticsTableViewItemSettings()
        {
            Decimals = DefaultDecimals;
            Clustering = new TrendClustering();
        }

        /// <summary>
        /// Gets/sets the theming overrides for the view item
        /// </summary>
        [ThemeEntryDefinition(0, "HeaderFontSize")]
        [ThemeEntryDefinition(100, "BackgroundColor", "Style")]
        [ThemeEntryDefinition(101, "CellBackgroundColor", "Style")]
        [ThemeEntryDefinition(102, "HeaderColor", "Style")]
        [ThemeEntryDefinition(103, "HeaderBackgroundColor", "Style")]
        [ThemeEntryDefinition(201, "UnknownColor", "Limits")]
        [ThemeEntryDefinition(202, "UnknownBackgroundColor", "Limits")]
        [ThemeEntryDefinition(203, "InvalidColor", "Limits")]
        [ThemeEntryDefinition(204, "InvalidBackgroundColor", "Limits")]
        [ThemeEntryDefinition(205, "NominalColor", "Limits")]
        [ThemeEntryDefinition(206, "NominalBackgroundColor", "Limits")]
        [ThemeEntryDefinition(207, "WarningColor", "Limits")]
        [ThemeEntryDefinition(208, "WarningBackgroundColor", "Limits")]
        [ThemeEntryDefinition(209, "ErrorColor", "Limits")]
        [ThemeEntryDefinition(210, "ErrorBackgroundColor", "Limits")]
        [ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }


        /// <summary>
        /// Clones the settings
        /// </summary>
        public override ViewItemSettingBase Clone() =>
            new StatisticsTableViewItemSettings
            {
                Decimals = Decimals,
                Clustering = Clustering?.Clone(),
                ClusterNumber = ClusterNumber,
                MainValueKind = MainValueKind,
                ShowMinMax = ShowMinMax,
                ShowNominal = ShowNominal,
                ShowColumnHeaders = ShowColumnHeaders,
                ShowRowHeaders = ShowRowHeaders,
                ThemeOverrides = ThemeOverrides
            };

        /// <summary>
        /// The cast always holds because the override constructs a StatisticsTableViewItemSettings;
        /// Clustering is deep-copied while enums, flags and the immutable string are assigned
        /// directly.
        /// </summary>
        StatisticsTableViewItemSettings ICloneable<StatisticsTableViewItemSettings>.Clone() => (StatisticsTableViewItemSettings) Clone();
    }
}
