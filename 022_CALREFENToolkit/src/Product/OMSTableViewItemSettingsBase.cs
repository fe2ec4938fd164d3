/*
 * Serves as an abstract settings base that declares the single ThemeOverrides string and the
 * numbered list of OMSTableStyles entries it may override. Entries are grouped: 0 for font size
 * and 10 for value column width, 100–104 for style colors, 201–211 for limit colors and the
 * opacity entry, and 300–304 for borders and margins.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// ThemeOverrides is virtual and serialized under its property name via nameof, so renaming it
	/// changes the stored element name in both data-contract and XML output. The region named Other
	/// files its entries under the BordersAndMargins category, and the Limits group starts at 201.
	/// The entries at 0 and 10 pass no category argument.
	/// </summary>
	[DataContract]
	public abstract class OMSTableViewItemSettingsBase : ViewItemSettingBase
	{
		//Settings Overrides
		[ThemeEntryDefinition(0, nameof(OMSTableStyles.FontSize))]
		[ThemeEntryDefinition(10, nameof(OMSTableStyles.ValueColumnWidth))]

		#region Colors
		[ThemeEntryDefinition(100, nameof(OMSTableStyles.BackgroundColor), ThemingUtility.Style)]
		[ThemeEntryDefinition(101, nameof(OMSTableStyles.CellColor), ThemingUtility.Style)]
		[ThemeEntryDefinition(102, nameof(OMSTableStyles.CellBackgroundColor), ThemingUtility.Style)]
		[ThemeEntryDefinition(103, nameof(OMSTableStyles.HeaderColor), ThemingUtility.Style)]
		[ThemeEntryDefinition(104, nameof(OMSTableStyles.HeaderBackgroundColor), ThemingUtility.Style)]
		#endregion

		#region Limits
		[ThemeEntryDefinition(201, nameof(OMSTableStyles.UnknownColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(202, nameof(OMSTableStyles.UnknownBackgroundColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(203, nameof(OMSTableStyles.InvalidColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(204, nameof(OMSTableStyles.InvalidBackgroundColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(205, nameof(OMSTableStyles.NominalColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(206, nameof(OMSTableStyles.NominalBackgroundColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(207, nameof(OMSTableStyles.WarningColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(208, nameof(OMSTableStyles.WarningBackgroundColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(209, nameof(OMSTableStyles.ErrorColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(210, nameof(OMSTableStyles.ErrorBackgroundColor), ThemingUtility.Limits)]
		[ThemeEntryDefinition(211, nameof(OMSTableStyles.NotUsedForClassificationOpacity), ThemingUtility.Limits)]
		#endregion

		#region Other
		[ThemeEntryDefinition(300, nameof(OMSTableStyles.BorderThickness), ThemingUtility.BordersAndMargins)]
		[ThemeEntryDefinition(301, nameof(OMSTableStyles.BorderColor), ThemingUtility.BordersAndMargins)]
		[ThemeEntryDefinition(302, nameof(OMSTableStyles.ViewItemMargin), ThemingUtility.BordersAndMargins)]
		[ThemeEntryDefinition(303, nameof(OMSTableStyles.CellMargin), ThemingUtility.BordersAndMargins)]
		[ThemeEntryDefinition(304, nameof(OMSTableStyles.CellPadding), ThemingUtility.BordersAndMargins)]
		#endregion

		[DataMember(Name = nameof(ThemeOverrides))]
		[XmlElement(nameof(ThemeOverrides))]
		public virtual string ThemeOverrides { get; set; }
	}
}
