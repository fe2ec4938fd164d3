/*
 * Holds the polar plot view item's settings: a chart title, separate x- and y-axis scales and a
 * theme override string, each written under a fixed name for both data-contract and XML
 * serialization. The constructor gives every object-valued setting a default instance. Clone
 * builds a new instance, copying the title and scales through their own Clone methods and
 * assigning the override string directly; the typed ICloneable Clone forwards to it and casts the
 * result. Attributes limit axis scale choices to Auto or Manual and list the chart styling
 * entries, grouped by category, that the theme override string may set.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Serialization.Extensions;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     Helper class holding all settings specific for the polar plot view item
	/// </summary>
	[DataContract]
	public class PolarViewItemSettings : ViewItemSettingBase, ICloneable<PolarViewItemSettings>
	{
		#region Constructor

		/// <summary>
		///     <see cref="PolarViewItemSettings" />-Constructor
		/// </summary>
		public PolarViewItemSettings()
		{
			// Each object-valued setting starts as a new default object, so a fresh instance can
			// be read without null checks; the public setters can still store null later, which
			// Clone copes with through null-conditional calls.
			Title = new ChartTitle();
			// The two axes get distinct AxisScale objects, so changing the x-axis scale never
			// alters the y-axis one.
			XAxisScale = new AxisScale();
			// This must stay a separate instance from XAxisScale for the same reason.
			YAxisScale = new AxisScale();
		}

		#endregion

		#region Public Properties

		/// <summary>
		///     Settings for the chart title
		/// </summary>
		[ViewItemOption]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; }

		/// <summary>
		///     Settings for the x-axis scaling
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { AxisScaleMode.Auto, AxisScaleMode.Manual })]
		[DataMember(Name = "XAxisScale")]
		[XmlElement("XAxisScale")]
		public AxisScale XAxisScale { get; set; }

		/// <summary>
		///     Settings for the y-axis scaling
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { AxisScaleMode.Auto, AxisScaleMode.Manual })]
		[DataMember(Name = "YAxisScale")]
		[XmlElement("YAxisScale")]
		public AxisScale YAxisScale { get; set; }

		#endregion

		#region Styling

		/// <summary>
		/// Theme overrides.
		/// </summary>
		[ThemeEntryDefinition((int)ChartStyling.TitleFontSize, nameof(ChartStyling.TitleFontSize))]
		[ThemeEntryDefinition((int)ChartStyling.LabelFontSize, nameof(ChartStyling.LabelFontSize))]
		[ThemeEntryDefinition((int)ChartStyling.UnknownPointColor, nameof(ChartStyling.UnknownPointColor), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.UnknownPointSize, nameof(ChartStyling.UnknownPointSize), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.InvalidPointColor, nameof(ChartStyling.InvalidPointColor), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.InvalidPointSize, nameof(ChartStyling.InvalidPointSize), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.NormalPointColor, nameof(ChartStyling.NormalPointColor), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.NormalPointSize, nameof(ChartStyling.NormalPointSize), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.WarningPointColor, nameof(ChartStyling.WarningPointColor), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.WarningPointSize, nameof(ChartStyling.WarningPointSize), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.ErrorPointColor, nameof(ChartStyling.ErrorPointColor), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.ErrorPointSize, nameof(ChartStyling.ErrorPointSize), ThemeEntryCategories.Points)]
		[ThemeEntryDefinition((int)ChartStyling.LimitNominalColor, nameof(ChartStyling.LimitNominalColor), ThemeEntryCategories.Limits)]
		[ThemeEntryDefinition((int)ChartStyling.LimitWarningColor, nameof(ChartStyling.LimitWarningColor), ThemeEntryCategories.Limits)]
		[ThemeEntryDefinition((int)ChartStyling.LimitErrorColor, nameof(ChartStyling.LimitErrorColor), ThemeEntryCategories.Limits)]
		[ThemeEntryDefinition((int)ChartStyling.LimitLineThickness, nameof(ChartStyling.LimitLineThickness), ThemeEntryCategories.Limits)]
		[ThemeEntryDefinition((int)ChartStyling.LimitLineStyle, nameof(ChartStyling.LimitLineStyle), ThemeEntryCategories.Limits)]
		[ThemeEntryDefinition((int)ChartStyling.BackgroundColor, nameof(ChartStyling.BackgroundColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.GridLineColor, nameof(ChartStyling.GridLineColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.AxisColor, nameof(ChartStyling.AxisColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.LabelColor, nameof(ChartStyling.LabelColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.TitleColor, nameof(ChartStyling.TitleColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.TitleBackgroundColor, nameof(ChartStyling.TitleBackgroundColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.RubberBandFillColor, nameof(ChartStyling.RubberBandFillColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.RubberBandStrokeColor, nameof(ChartStyling.RubberBandStrokeColor), ThemeEntryCategories.Other)]
		[ThemeEntryDefinition((int)ChartStyling.BorderThickness, nameof(ChartStyling.BorderThickness), ThemeEntryCategories.BordersAndMargins)]
		[ThemeEntryDefinition((int)ChartStyling.BorderColor, nameof(ChartStyling.BorderColor), ThemeEntryCategories.BordersAndMargins)]
		[ThemeEntryDefinition((int)ChartStyling.ViewItemMargin, nameof(ChartStyling.ViewItemMargin), ThemeEntryCategories.BordersAndMargins)]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		#endregion
		
		#region Clone

		/// <summary>
		///     Creates a clone of this <see cref="PolarViewItemSettings" />-object
		/// </summary>
		/// <returns>Returns the clone of this <see cref="PolarViewItemSettings" />-object</returns>
		public override ViewItemSettingBase Clone()
		{
			// Title and scales are copied through their own Clone methods, so the copy does not
			// share those objects with this instance; a null member stays null in the copy.
			// ThemeOverrides is a string, and strings are immutable, so sharing the reference is
			// enough. Only the four settings listed here are transferred, so a property added to
			// this class must also be added here, or clones will hold its constructor default
			// instead.
			return new PolarViewItemSettings
			{
				Title = Title?.Clone(),
				XAxisScale = XAxisScale?.Clone(),
				YAxisScale = YAxisScale?.Clone(),
				ThemeOverrides = ThemeOverrides,
			};
		}

		/// <summary>
		/// This explicit interface implementation is reachable only through an
		/// ICloneable&lt;PolarViewItemSettings&gt; reference, and it reuses the override so both
		/// clone paths produce the same copy.
		/// </summary>
		PolarViewItemSettings ICloneable<PolarViewItemSettings>.Clone()
		{
			// The cast succeeds as long as Clone returns a PolarViewItemSettings, which the
			// override above always does.
			return (PolarViewItemSettings)Clone();
		}

		#endregion
	}
}
