/*
 * Holds the options of a product selector view item: a chart title, four display flags and a
 * string of theme overrides. The flags and title are marked with ViewItemOption, and
 * ThemeOverrides carries ThemeEntryDefinition attributes listing the theme entries it may
 * override, grouped into sections. Clone builds a new instance field by field and is reached both
 * through the base-typed override and the typed ICloneable interface.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Contains all the settings for a product selector view item. 
    /// </summary>
    [DataContract]
    public class ProductSelectorViewItemSettings : ViewItemSettingBase, ICloneable<ProductSelectorViewItemSettings>
    {
        /// <summary>
        /// Public key names for theme entries; none of them is read elsewhere in this class.
        /// </summary>
        public const String InvalidColorThemeEntryKey = "ResultSelectorInvalidColor";
        public const String WarningColorThemeEntryKey = "ResultSelectorWarningColor";
        public const String ErrorColorThemeEntryKey = "ResultSelectorErrorColor";
        public const String BackgroundColorThemeEntryKey = "ResultSelectorBackgroundColor";
        public const String BorderThicknessThemeEntryKey = "ResultSelectorBorderThickness";
        public const String BorderColorThemeEntryKey = "ResultSelectorBorderColor";
        public const String ViewItemMarginThemeEntryKey = "ResultSelectorViewItemMargin";

        /// <summary>
        /// A new instance shows invalid, warning, error and load-end entries and has an empty
        /// title, while ThemeOverrides stays null until set.
        /// </summary>
        public ProductSelectorViewItemSettings()
        {
            this.Title = new ChartTitle();
            this.ShowInvalids = true;
            this.ShowWarnings = true;
            this.ShowErrors = true;
            this.ShowLoadEnds = true;
        }

        [ViewItemOption]
        [DataMember(Name = nameof(Title))]
        [XmlElement(nameof(Title))]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// These four flags carry OnChange = GetData, which Title's ViewItemOption does not.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(ShowInvalids))]
        [XmlElement(nameof(ShowInvalids))]
        public Boolean ShowInvalids { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(ShowWarnings))]
        [XmlElement(nameof(ShowWarnings))]
        public Boolean ShowWarnings { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(ShowErrors))]
        [XmlElement(nameof(ShowErrors))]
        public Boolean ShowErrors { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(ShowLoadEnds))]
        [XmlElement(nameof(ShowLoadEnds))]
        public Boolean ShowLoadEnds { get; set; }

        /// <summary>
        /// Each definition names an overridable theme entry and, for most, its section (Style,
        /// Other or BordersAndMargins); the first three give no section. IconSize alone names an
        /// editor type, Double, limited to 10 through 100. All overrides are kept in this single
        /// string property.
        /// </summary>
        [ThemeEntryDefinition(ThemeEntries.TitleFontSize, nameof(ThemeEntries.TitleFontSize))]
        [ThemeEntryDefinition(ThemeEntries.ProductFontSize, nameof(ThemeEntries.ProductFontSize))]
        [ThemeEntryDefinition(ThemeEntries.CategoryFontSize, nameof(ThemeEntries.CategoryFontSize))]
        [ThemeEntryDefinition(ThemeEntries.ProductColor, nameof(ThemeEntries.ProductColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.CategoryColor, nameof(ThemeEntries.CategoryColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.CategoryBackgroundColor, nameof(ThemeEntries.CategoryBackgroundColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.EvenRunsColor, nameof(ThemeEntries.EvenRunsColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.UnevenRunsColor, nameof(ThemeEntries.UnevenRunsColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.InvalidColor, nameof(ThemeEntries.InvalidColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.WarningColor, nameof(ThemeEntries.WarningColor), nameof(ThemeSections.Style))]
        [ThemeEntryDefinition(ThemeEntries.ErrorColor, nameof(ThemeEntries.ErrorColor), nameof(ThemeSections.Style))]

        [ThemeEntryDefinition(ThemeEntries.BackgroundColor, nameof(ThemeEntries.BackgroundColor), nameof(ThemeSections.Other))]
        [ThemeEntryDefinition(ThemeEntries.SelectedOverlayColor, nameof(ThemeEntries.SelectedOverlayColor), nameof(ThemeSections.Other))]
        [ThemeEntryDefinition(ThemeEntries.HotOverlayColor, nameof(ThemeEntries.HotOverlayColor), nameof(ThemeSections.Other))]
        [ThemeEntryDefinition(ThemeEntries.CategoryFontWeight, nameof(ThemeEntries.CategoryFontWeight), nameof(ThemeSections.Other))]
        [ThemeEntryDefinition(ThemeEntries.TitleColor, nameof(ThemeEntries.TitleColor), nameof(ThemeSections.Other))]
        [ThemeEntryDefinition(ThemeEntries.TitleBackgroundColor, nameof(ThemeEntries.TitleBackgroundColor), nameof(ThemeSections.Other))]

        [ThemeEntryDefinition(ThemeEntries.BorderThickness, nameof(ThemeEntries.BorderThickness), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.BorderColor, nameof(ThemeEntries.BorderColor), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.ViewItemMargin, nameof(ThemeEntries.ViewItemMargin), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.ProductPadding, nameof(ThemeEntries.ProductPadding), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.ProductMargin, nameof(ThemeEntries.ProductMargin), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.CategoryMargin, nameof(ThemeEntries.CategoryMargin), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.CategoryPadding, nameof(ThemeEntries.CategoryPadding), nameof(ThemeSections.BordersAndMargins))]
        [ThemeEntryDefinition(ThemeEntries.IconSize, nameof(ThemeEntries.IconSize), nameof(ThemeSections.BordersAndMargins), ThemeEntryEditorType.Double, MinValue = 10, MaxValue = 100)]
        [ThemeEntryDefinition(ThemeEntries.ButtonPadding, nameof(ThemeEntries.ButtonPadding), nameof(ThemeSections.BordersAndMargins))]
        [DataMember(Name = nameof(ThemeOverrides))]
        [XmlElement(nameof(ThemeOverrides))]
        public String ThemeOverrides { get; set; }

        /// <summary>
        /// Title is cloned through its own Clone, with null kept as null; the flags are copied as
        /// values and the ThemeOverrides string is shared, which is harmless since strings are
        /// immutable.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new ProductSelectorViewItemSettings
            {
                Title = this.Title?.Clone(),
                ShowInvalids = this.ShowInvalids,
                ShowWarnings = this.ShowWarnings,
                ShowErrors = this.ShowErrors,
                ShowLoadEnds = this.ShowLoadEnds,
                ThemeOverrides = this.ThemeOverrides
            };
        }

        /// <summary>
        /// The cast holds for this class's Clone, which builds a ProductSelectorViewItemSettings;
        /// it gives callers of the typed interface the result without casting themselves.
        /// </summary>
        ProductSelectorViewItemSettings ICloneable<ProductSelectorViewItemSettings>.Clone()
        {
            return (ProductSelectorViewItemSettings)this.Clone();
        }
    }
}
