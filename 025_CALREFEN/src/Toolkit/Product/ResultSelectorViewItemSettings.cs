/*
 * Holds the settings of a result selector view item. It has a title, redraw flags for double and
 * spectrum results, history-only refresh flags for invalids, warnings, errors, load ends and a
 * cursor, a run range sync mode, and theme overrides. The constructor turns on every flag except
 * ShowSpectrumResults, which stays false, and leaves RunRangeSyncMode at its zero value. Clone
 * copies all ten properties into a new instance and clones a non-null title.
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
    public class ResultSelectorViewItemSettings : ViewItemSettingBase, ICloneable<ResultSelectorViewItemSettings>
    {
        #region Constructors

        /// <summary>
        /// Double results are shown by default, and spectrum results are not, since
        /// ShowSpectrumResults is never set here.
        /// </summary>
        public ResultSelectorViewItemSettings()
        {
            ShowDoubleResults = true;
            this.Title = new ChartTitle();

            ShowInvalids = true;
            ShowWarnings = true;
            ShowErrors = true;
            ShowLoadEnds = true;
            ShowCursor = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Both result type flags request a Redraw when changed.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowDoubleResults")]
        [XmlElement("ShowDoubleResults")]
        public bool ShowDoubleResults { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "ShowSpectrumResults")]
        [XmlElement("ShowSpectrumResults")]
        public bool ShowSpectrumResults
        {
            get;
            set;
        }

        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// These four flags apply to history only and request a Refresh rather than a Redraw. Each
        /// names a BabelDescription key for its description text.
        /// </summary>
        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Refresh, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowInvalids_ResultSelector")]
        [DataMember(Name = "ShowInvalids")]
        [XmlElement("ShowInvalids")]
        public bool ShowInvalids { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Refresh, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowWarnings_ResultSelector")]
        [DataMember(Name = "ShowWarnings")]
        [XmlElement("ShowWarnings")]
        public bool ShowWarnings { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Refresh, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowErrors_ResultSelector")]
        [DataMember(Name = "ShowErrors")]
        [XmlElement("ShowErrors")]
        public bool ShowErrors { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Refresh, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowLoadEnds_ResultSelector")]
        [DataMember(Name = "ShowLoadEnds")]
        [XmlElement("ShowLoadEnds")]
        public bool ShowLoadEnds { get; set; }

        /// <summary>
        /// Like the flags above it has a description, but it names no BabelDescription key.
        /// </summary>
        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Refresh, HasDescription = true)]
        [DataMember(Name = "ShowCursor")]
        [XmlElement("ShowCursor")]
        public bool ShowCursor { get; set; }

        /// <summary>
        /// The only option marked IsGarmerioOnly, and it requests a Redraw.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Redraw)]
        [DataMember(Name = "RunRangeSyncMode")]
        [XmlElement("RunRangeSyncMode")]
        public RunRangeSyncMode RunRangeSyncMode { get; set; }

        /// <summary>
        /// Mirrors the product selector's definitions with Result in place of Product, adds
        /// CursorColor at 108, and has no IconSize or ButtonPadding entries.
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "ResultFontSize")]
        [ThemeEntryDefinition(2, "CategoryFontSize")]

        [ThemeEntryDefinition(100, "ResultColor", "Style")]
        [ThemeEntryDefinition(101, "CategoryColor", "Style")]
        [ThemeEntryDefinition(102, "CategoryBackgroundColor", "Style")]
        [ThemeEntryDefinition(103, "EvenRunsColor", "Style")]
        [ThemeEntryDefinition(104, "UnevenRunsColor", "Style")]
        [ThemeEntryDefinition(105, "InvalidColor", "Style")]
        [ThemeEntryDefinition(106, "WarningColor", "Style")]
        [ThemeEntryDefinition(107, "ErrorColor", "Style")]
        [ThemeEntryDefinition(108, "CursorColor", "Style")]

        [ThemeEntryDefinition(200, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(201, "SelectedOverlayColor", "Other")]
        [ThemeEntryDefinition(202, "HotOverlayColor", "Other")]
        [ThemeEntryDefinition(203, "CategoryFontWeight", "Other")]
        [ThemeEntryDefinition(204, "TitleColor", "Other")]
        [ThemeEntryDefinition(205, "TitleBackgroundColor", "Other")]

        [ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(303, "ResultPadding", "BordersAndMargins")]
        [ThemeEntryDefinition(304, "ResultMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(305, "CategoryMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(306, "CategoryPadding", "BordersAndMargins")]

        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }
        #endregion

        /// <summary>
        /// A property omitted here reverts to its constructor default in the copy, e.g.
        /// ShowSpectrumResults to false or ShowCursor to true. A null Title stays null.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new ResultSelectorViewItemSettings
                    {
                        Title = (this.Title != null) ? this.Title.Clone() : null,
                        ShowSpectrumResults = this.ShowSpectrumResults,
                        ShowDoubleResults = this.ShowDoubleResults,
                        ShowInvalids = this.ShowInvalids,
                        ShowWarnings = this.ShowWarnings,
                        ShowErrors = this.ShowErrors,
                        ShowLoadEnds = this.ShowLoadEnds,
                        ShowCursor = this.ShowCursor,
                        RunRangeSyncMode = this.RunRangeSyncMode,
                        ThemeOverrides = this.ThemeOverrides
                    };
        }

        /// <summary>
        /// Forwards to the virtual Clone and casts the result to this type.
        /// </summary>
        ResultSelectorViewItemSettings ICloneable<ResultSelectorViewItemSettings>.Clone()
        {
            return (ResultSelectorViewItemSettings)this.Clone();
        }
    }
}
