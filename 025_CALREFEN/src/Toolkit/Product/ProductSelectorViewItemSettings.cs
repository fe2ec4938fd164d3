/*
 * Holds the settings of a product selector view item: a chart title, four visibility flags that
 * request a redraw on change, and a theme override string. All of them serialize as named data
 * members and XML elements. The constructor creates a title and turns every flag on. Clone builds
 * a new instance that copies each of the six properties and calls Clone on a non-null title. The
 * typed ICloneable implementation forwards to that override.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common;
using System.Xml.Serialization;
using CALREFEN.Common.Converter;
using CALREFEN.Common.Extensions;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class ProductSelectorViewItemSettings : ViewItemSettingBase, ICloneable<ProductSelectorViewItemSettings>
    {
        #region Static Fields and Constants
        /// <summary>
        /// Public theme entry keys with a ResultSelector prefix, covering colors, border thickness
        /// and view item margin.
        /// </summary>
        public const string InvalidColorThemeEntryKey = "ResultSelectorInvalidColor";
        public const string WarningColorThemeEntryKey = "ResultSelectorWarningColor";
        public const string ErrorColorThemeEntryKey = "ResultSelectorErrorColor";
        public const string BackgroundColorThemeEntryKey = "ResultSelectorBackgroundColor";
        public const string BorderThicknessThemeEntryKey = "ResultSelectorBorderThickness";
        public const string BorderColorThemeEntryKey = "ResultSelectorBorderColor";
        public const string ViewItemMarginThemeEntryKey = "ResultSelectorViewItemMargin";
        #endregion

        #region Constructors

        /// <summary>
        /// A new item shows invalids, warnings, errors and load ends, and has a non-null title.
        /// </summary>
        public ProductSelectorViewItemSettings()
        {
            this.Title = new ChartTitle();

            ShowInvalids = true;
            ShowWarnings = true;
            ShowErrors = true;
            ShowLoadEnds = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Marked as a view item option with no OnChange setting, unlike the flags below.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// Each of the four flags requests a Redraw when changed.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowInvalids")]
        [XmlElement("ShowInvalids")]
        public bool ShowInvalids { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowWarnings")]
        [XmlElement("ShowWarnings")]
        public bool ShowWarnings { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowErrors")]
        [XmlElement("ShowErrors")]
        public bool ShowErrors { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowLoadEnds")]
        [XmlElement("ShowLoadEnds")]
        public bool ShowLoadEnds { get; set; }

        /// <summary>
        /// The definitions are numbered by group: 0 to 2 are font sizes with no group name, the
        /// 100s are Style, the 200s Other and the 300s BordersAndMargins. IconSize is the only
        /// entry given a Double editor, limited to 10 through 100. Clone copies the ThemeOverrides
        /// string as it is.
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "ProductFontSize")]
        [ThemeEntryDefinition(2, "CategoryFontSize")]

        [ThemeEntryDefinition(100, "ProductColor", "Style")]
        [ThemeEntryDefinition(101, "CategoryColor", "Style")]
        [ThemeEntryDefinition(102, "CategoryBackgroundColor", "Style")]
        [ThemeEntryDefinition(103, "EvenRunsColor", "Style")]
        [ThemeEntryDefinition(104, "UnevenRunsColor", "Style")]
        [ThemeEntryDefinition(105, "InvalidColor", "Style")]
        [ThemeEntryDefinition(106, "WarningColor", "Style")]
        [ThemeEntryDefinition(107, "ErrorColor", "Style")]

        [ThemeEntryDefinition(200, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(201, "SelectedOverlayColor", "Other")]
        [ThemeEntryDefinition(202, "HotOverlayColor", "Other")]
        [ThemeEntryDefinition(203, "CategoryFontWeight", "Other")]
        [ThemeEntryDefinition(204, "TitleColor", "Other")]
        [ThemeEntryDefinition(205, "TitleBackgroundColor", "Other")]

        [ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(303, "ProductPadding", "BordersAndMargins")]
        [ThemeEntryDefinition(304, "ProductMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(305, "CategoryMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(306, "CategoryPadding", "BordersAndMargins")]
        [ThemeEntryDefinition(307, "IconSize", "BordersAndMargins", ThemeEntryEditorType.Double, MinValue = 10, MaxValue = 100)]
        [ThemeEntryDefinition(308, "ButtonPadding", "BordersAndMargins")]

        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }
        #endregion

        /// <summary>
        /// The object initializer runs after the constructor, so a property left out here keeps the
        /// constructor default, for example a flag reverts to true. A null Title is copied as null
        /// and replaces the constructor's new title.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new ProductSelectorViewItemSettings
                    {
                        Title = this.Title != null ? this.Title.Clone() : null,
                        ShowInvalids = this.ShowInvalids,
                        ShowWarnings = this.ShowWarnings,
                        ShowErrors = this.ShowErrors,
                        ShowLoadEnds = this.ShowLoadEnds,
                        ThemeOverrides = this.ThemeOverrides
                    };
        }

        /// <summary>
        /// Forwards to the virtual Clone and casts the result to this type.
        /// </summary>
        ProductSelectorViewItemSettings ICloneable<ProductSelectorViewItemSettings>.Clone()
        {
            return (ProductSelectorViewItemSettings)this.Clone();
        }
    }
}
