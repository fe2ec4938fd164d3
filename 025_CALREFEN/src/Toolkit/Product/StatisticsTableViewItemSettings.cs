/*
 * Holds the options for a statistics table view: the number of decimals, clustering, cluster
 * number, main value kind, which headers and min, max and nominal values to show, and theme
 * overrides, each under a fixed serialization name. Clone copies them into a new instance, cloning
 * the nested clustering object.
 */
using CALREFEN.Common;
using CALREFEN.Themeing;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
   [DataContract]
   public class StatisticsTableViewItemSettings : ViewItemSettingBase, ICloneable<StatisticsTableViewItemSettings>
   {
      /// <summary>
      /// The option list on Decimals offers 0 through 10, matching MinDecimals and MaxDecimals; new
      /// instances start at 2.
      /// </summary>
      public const int DefaultDecimals = 2;
      public const int MinDecimals = 0;
      public const int MaxDecimals = 10;

      public StatisticsTableViewItemSettings()
      {
         Decimals = DefaultDecimals;
         // Created here so a new instance always has a clustering object; DataContractSerializer
         // skips the constructor, so an instance it reads keeps null when the payload omits
         // Clustering.
         Clustering = new TrendClustering();
      }

      [DataMember(Name = "Decimals"), XmlElement("Decimals"), ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
      public int Decimals { get; set; }

      /// <summary>
      /// Offers only the None and ProductId modes, is flagged IsLiveOnly, and a change carries the
      /// UpdateCalculationOptions action.
      /// </summary>
      [DataMember(Name = "Clustering"), XmlElement("Clustering"), ViewItemOption(IsLiveOnly = true, OnChange = ViewItemOptionOnChange.UpdateCalculationOptions, AvailableValues = new object[] { TrendClusteringMode.None, TrendClusteringMode.ProductId })]
      public TrendClustering Clustering { get; set; }

      [DataMember(Name = "ClusterNumber"), XmlElement("ClusterNumber"), ViewItemOption(OnChange = ViewItemOptionOnChange.UpdateCalculationOptions)]
      public ClusterNumber ClusterNumber { get; set; }

      [DataMember(Name = "MainValueKind"), XmlElement("MainValueKind"), ViewItemOption(OnChange = ViewItemOptionOnChange.UpdateCalculationOptions)]
      public StatisticsTableMainValueKind MainValueKind { get; set; }

      [ThemeEntryDefinition(0, "HeaderFontSize"),
      // Style
      ThemeEntryDefinition(100, "BackgroundColor", "Style"),
      ThemeEntryDefinition(101, "CellBackgroundColor", "Style"),
      ThemeEntryDefinition(102, "HeaderColor", "Style"),
      ThemeEntryDefinition(103, "HeaderBackgroundColor", "Style"),
      // Limits
      ThemeEntryDefinition(201, "UnknownColor", "Limits"),
      ThemeEntryDefinition(202, "UnknownBackgroundColor", "Limits"),
      ThemeEntryDefinition(203, "InvalidColor", "Limits"),
      ThemeEntryDefinition(204, "InvalidBackgroundColor", "Limits"),
      ThemeEntryDefinition(205, "NominalColor", "Limits"),
      ThemeEntryDefinition(206, "NominalBackgroundColor", "Limits"),
      ThemeEntryDefinition(207, "WarningColor", "Limits"),
      ThemeEntryDefinition(208, "WarningBackgroundColor", "Limits"),
      ThemeEntryDefinition(209, "ErrorColor", "Limits"),
      ThemeEntryDefinition(210, "ErrorBackgroundColor", "Limits"),
      // Border and margins
       ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins"),
       ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins"),
       ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins"),
       // Overrides
       DataMember(Name = "ThemeOverrides"), XmlElement("ThemeOverrides")]
      public string ThemeOverrides { get; set; }

      /// <summary>
      /// These true initializers run only when the constructor runs, so code and XmlSerializer
      /// start with true. DataContractSerializer runs neither, so it leaves false for any flag
      /// missing from the payload.
      /// </summary>
      [DataMember(Name = "ShowMinMax"), XmlElement("ShowMinMax"), ViewItemOption]
      public bool ShowMinMax { get; set; } = true;

      [DataMember(Name = "ShowNominal"), XmlElement("ShowNominal"), ViewItemOption]
      public bool ShowNominal { get; set; } = true;

      [DataMember(Name = "ShowColumnHeaders"), XmlElement("ShowColumnHeaders"), ViewItemOption]
      public bool ShowColumnHeaders { get; set; } = true;

      [DataMember(Name = "ShowRowHeaders"), XmlElement("ShowRowHeaders"), ViewItemOption]
      public bool ShowRowHeaders { get; set; } = true;

      /// <summary>
      /// Copies every member declared here into a new instance. Clustering is cloned with ?. so a
      /// null stays null, the rest are assigned, and the copied Decimals replaces the default of 2
      /// set by the constructor.
      /// </summary>
      public override ViewItemSettingBase Clone()
      {
         return new StatisticsTableViewItemSettings()
         {
            Decimals = Decimals,
            Clustering = Clustering?.Clone(),
            ClusterNumber = ClusterNumber,
            MainValueKind = MainValueKind,
            ShowMinMax = ShowMinMax,
            ShowNominal = ShowNominal,
            ShowColumnHeaders = ShowColumnHeaders,
            ShowRowHeaders = ShowRowHeaders,
            ThemeOverrides = ThemeOverrides,
         };
      }
      /// <summary>
      /// Explicit typed clone; the cast holds because Clone above always creates this class.
      /// </summary>
      StatisticsTableViewItemSettings ICloneable<StatisticsTableViewItemSettings>.Clone()
      {
         return (StatisticsTableViewItemSettings)Clone();
      }
   }
}
