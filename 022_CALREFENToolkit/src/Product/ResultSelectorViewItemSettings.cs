/*
 * Stores the options of a result selector view item, marks each one with ViewItemOption metadata
 * and theme entry definitions, and copies them on demand. Each option is serialized twice, as a
 * data-contract member and as an XML element, under the same name. The constructor sets the
 * defaults that a newly created item starts with. The public override and the explicit typed
 * interface method share one copy routine, so callers get the same result through either clone
 * path.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class ResultSelectorViewItemSettings : ViewItemSettingBase, ICloneable<ResultSelectorViewItemSettings>
    {
        public ResultSelectorViewItemSettings()
        {
            // Every flag starts true except ShowSpectrumResults, which keeps the bool default of
            // false. RunRangeSyncMode keeps the enum's zero value. Title starts as an empty
            // ChartTitle rather than null.
            ShowDoubleResults = true;
            Title = new ChartTitle();
            ShowInvalids = true;
            ShowWarnings = true;
            ShowErrors = true;
            ShowLoadEnds = true;
            ShowCursor = true;
        }

        /// <summary>
        /// Double and spectrum visibility use OnChange GetData, while the status-related flags
        /// below use GetAndUpdateDetails.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "ShowDoubleResults")]
        [XmlElement("ShowDoubleResults")]
        public bool ShowDoubleResults { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "ShowSpectrumResults")]
        [XmlElement("ShowSpectrumResults")]
        public bool ShowSpectrumResults { get; set; }

        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// The four status flags share IsHistoryOnly and HasDescription. Each one points to its own
        /// BabelDescription key; ShowCursor sets HasDescription but gives no key.
        /// </summary>
        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetAndUpdateDetails, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowInvalids_ResultSelector")]
        [DataMember(Name = "ShowInvalids")]
        [XmlElement("ShowInvalids")]
        public bool ShowInvalids { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetAndUpdateDetails, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowWarnings_ResultSelector")]
        [DataMember(Name = "ShowWarnings")]
        [XmlElement("ShowWarnings")]
        public bool ShowWarnings { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetAndUpdateDetails, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowErrors_ResultSelector")]
        [DataMember(Name = "ShowErrors")]
        [XmlElement("ShowErrors")]
        public bool ShowErrors { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetAndUpdateDetails, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowLoadEnds_ResultSelector")]
        [DataMember(Name = "ShowLoadEnds")]
        [XmlElement("ShowLoadEnds")]
        public bool ShowLoadEnds { get; set; }

        [ViewItemOption(IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetAndUpdateDetails, HasDescription = true)]
        [DataMember(Name = "ShowCursor")]
        [XmlElement("ShowCursor")]
        public bool ShowCursor { get; set; }

        /// <summary>
        /// This is the only option here with IsGarmerioOnly set, used together with IsHistoryOnly.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "RunRangeSyncMode")]
        [XmlElement("RunRangeSyncMode")]
        public RunRangeSyncMode RunRangeSyncMode{ get; set; }

        /// <summary>
        /// The theme entry ids fall into blocks: 0–2 have no category, 100s are Style, 200s are
        /// Other and 300s are BordersAndMargins. ThemeOverrides itself is stored as one string.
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

        /// <summary>
        /// Title is copied through its own Clone, and the null-conditional keeps a null Title null
        /// instead of throwing. The remaining options are value types or a string and are assigned
        /// directly. An option added to this class has to be added here as well, or clones lose it.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new ResultSelectorViewItemSettings()
            {
                Title = Title?.Clone(),
                ShowSpectrumResults = ShowSpectrumResults,
                ShowDoubleResults = ShowDoubleResults,
                ShowInvalids = ShowInvalids,
                ShowWarnings = ShowWarnings,
                ShowErrors = ShowErrors,
                ShowLoadEnds = ShowLoadEnds,
                ShowCursor = ShowCursor,
                RunRangeSyncMode = RunRangeSyncMode,
                ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// The cast cannot fail because the override above always constructs a
        /// ResultSelectorViewItemSettings.
        /// </summary>
        ResultSelectorViewItemSettings ICloneable<ResultSelectorViewItemSettings>.Clone()
        {
            return (ResultSelectorViewItemSettings)Clone();
        }
    }
}
