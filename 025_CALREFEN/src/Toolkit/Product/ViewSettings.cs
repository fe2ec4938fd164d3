/*
 * Models a grid-based view and how it is stored. A ViewSetting holds a grid size capped at 12 by
 * 12 and a list of ViewItemSetting cells, each with a position, span, result descriptions and a
 * polymorphic ViewItemSettingBase object. ViewItemSettingReflector reads attributes on those
 * settings types to build theme entries and editable options, and writes edited option values back
 * by reflection. ViewTemplate wraps one ViewSetting with an Id and preview and saves, loads or
 * deletes it as an "<Id>.ovtx" XML file in a repository. Clone runs down the same chain, from
 * template to view to each item to its settings object.
 */
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Themeing;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Storage;
using CALREFEN.Toolkit.UI;
using CALREFEN.Toolkit.UI.Themeing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// A collection of settings per view item.
	/// </summary>
	public class ViewItemSetting : ICloneable<ViewItemSetting>, INotifyPropertyChanged
	{
		private ResultDescription _description;
		private ResultDescriptionCollection _resultDescriptions;
		private int _column;
		private int _row;
		private ResultViewType _resultType;
		private bool _showTrend;
		/// <summary>
		/// Type-specific settings for the item, one of the ViewItemSettingBase subclasses; it is
		/// cloned through its own abstract Clone.
		/// </summary>
		private ViewItemSettingBase _settings;

		/// <summary>
		/// Assigned a new Guid by the constructor and serialized, so the value read from storage
		/// replaces it on load.
		/// </summary>
		[DataMember(Name = "Id")]
		[XmlElement("Id")]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the result description.
		/// </summary>
		[DataMember(Name = "Result")]
		[XmlElement("Result")]
		public ResultDescription ResultDescription
		{
			get { return _description; }
			set
			{
				// The static object.Equals accepts nulls on either side and otherwise defers to
				// ResultDescription's own Equals, so assigning an equal but distinct instance
				// keeps the old one and raises no event.
				if (Equals(_description, value))
					return;
				_description = value;
				OnPropertyChanged("ResultDescription");
			}
		}

		/// <summary>
		/// Gets or sets the result descriptions.
		/// </summary>
		[DataMember(Name = "Results")]
		[XmlElement("Results")]
		public ResultDescriptionCollection ResultDescriptions
		{
			get { return _resultDescriptions; }
			set
			{
				// A different collection with the same items in the same order counts as
				// unchanged: the old instance is kept and no event fires.
				if (value == _resultDescriptions || (value != null && _resultDescriptions != null && value.SequenceEqual(_resultDescriptions)))
					return;
				_resultDescriptions = value;
				OnPropertyChanged("ResultDescriptions");
			}
		}

		/// <summary>
		/// Gets or sets whether this result can be changed by a results selector.
		/// </summary>
		[DataMember(Name = "IsDynamicResultSelectionEnabled")]
		[XmlElement("IsDynamicResultSelectionEnabled")]
		public bool IsDynamicResultSelectionEnabled { get; set; }

		/// <summary>
		/// Gets or sets the column.
		/// </summary>
		[DataMember(Name = "Column")]
		[XmlElement("Column")]
		public int Column
		{
			get { return _column; }
			set
			{
				if (value == _column)
					return;
				_column = value;
				OnPropertyChanged("Column");
			}
		}

		/// <summary>
		/// Gets or sets the row.
		/// </summary>
		[DataMember(Name = "Row")]
		[XmlElement("Row")]
		public int Row
		{
			get { return _row; }
			set
			{
				if (value == _row)
					return;
				_row = value;
				OnPropertyChanged("Row");
			}
		}

		/// <summary>
		/// Gets or sets the column span.
		/// </summary>
		[DataMember(Name = "ColumnSpan")]
		[XmlElement("ColumnSpan")]
		public int ColumnSpan
		{
			get { return _columnSpan; }
			set
			{
				if (value == _columnSpan)
					return;
				_columnSpan = value;
				OnPropertyChanged("ColumnSpan");
			}
		}

		/// <summary>
		/// Gets or sets the row span.
		/// </summary>
		[DataMember(Name = "RowSpan")]
		[XmlElement("RowSpan")]
		public int RowSpan
		{
			get { return _rowSpan; }
			set
			{
				if (value == _rowSpan)
					return;
				_rowSpan = value;
				OnPropertyChanged("RowSpan");
			}
		}

		/// <summary>
		/// Sets all four placement fields before raising any event, so a handler notified about Row
		/// already sees the new Column and spans rather than a half-moved item. Each event is
		/// raised only for a value that changed; for example, moving from (0,0,1,1) to (0,2,1,1)
		/// raises only "Column".
		/// </summary>
		public void Move(int row, int column, int rowSpan, int columnSpan)
		{
			var oldRow = _row;
			var oldColumn = _column;
			var oldRowSpan = _rowSpan;
			var oldColumnSpan = _columnSpan;

			_row = row;
			_column = column;
			_rowSpan = rowSpan;
			_columnSpan = columnSpan;

			// Only fire the events for properties that really changed
			if (_row != oldRow) OnPropertyChanged("Row");
			if (_column != oldColumn) OnPropertyChanged("Column");
			if (_rowSpan != oldRowSpan) OnPropertyChanged("RowSpan");
			if (_columnSpan != oldColumnSpan) OnPropertyChanged("ColumnSpan");
		}

		/// <summary>
		/// Gets or sets the result type.
		/// </summary>
		[DataMember(Name = "ResultType")]
		[XmlElement("ResultType")]
		public ResultViewType ResultType
		{
			get { return _resultType; }
			set
			{
				if (value == _resultType)
					return;
				_resultType = value;
				OnPropertyChanged("ResultType");
			}
		}

		/// <summary>
		/// Gets or sets whether the trend buttons are visible
		/// </summary>
		[DataMember(Name = "ShowTrend")]
		[XmlElement("ShowTrend")]
		public bool ShowTrend
		{
			get { return _showTrend; }
			set
			{
				if (value == _showTrend)
					return;
				_showTrend = value;
				OnPropertyChanged("ShowTrend");
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public string Title
		{
			get { return _title; }
			set
			{
				if (value == _title)
					return;
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		[DataMember(Name = "Settings")]
		[XmlElement("Settings")]
		public ViewItemSettingBase Settings
		{
			get { return _settings; }
			set
			{
				if (value == _settings)
					return;
				_settings = value;
				OnPropertyChanged("Settings");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Spans start at 1 so a new item covers a single cell. The title starts as a placeholder
		/// until one is set.
		/// </summary>
		private int _columnSpan = 1;
		private int _rowSpan = 1;
		private string _title = "<Result info>";

		private void OnPropertyChanged(string propertyName)
		{
			// The handler is read into a local once, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var handler = PropertyChanged;
			if ( handler != null )
				handler( this, new PropertyChangedEventArgs( propertyName ) );
		}

		public ViewItemSetting()
		{
			// Each new instance gets a fresh identity. Clone overwrites it with the source's Id
			// through the initializer.
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// Id is kept, so a clone has the same identity as its source. Title is copied as well, so
		/// the clone keeps the source's title.
		/// </summary>
		public ViewItemSetting Clone()
		{
			// Built through the public setters, which raise PropertyChanged only on the new
			// object. The description, collection and settings are cloned, so edits to the copy do
			// not reach the source.
			return new ViewItemSetting
			{
				Id = Id,
				ResultDescription = ResultDescription != null
					? ResultDescription.Clone()
					: null,
				ResultDescriptions = ResultDescriptions != null
					? ResultDescriptions.Clone()
					: null,
				IsDynamicResultSelectionEnabled = IsDynamicResultSelectionEnabled,
				Column = Column,
				Row = Row,
				ColumnSpan = ColumnSpan,
				RowSpan = RowSpan,
				ResultType = ResultType,
				ShowTrend = ShowTrend,
				Title = Title,
				Settings = Settings != null
					? Settings.Clone()
					: null,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Flattens the two storage forms into one list, the single description first and then the
		/// collection's items. It returns an empty list when both are null.
		/// </summary>
		public List<ResultDescription> GetResultOrResults()
		{
			var results = new List<ResultDescription>();
			if (ResultDescription != null) results.Add(ResultDescription);
			if (ResultDescriptions != null) results.AddRange(ResultDescriptions);
			return results;
		}

		/// <summary>
		/// Inverse of GetResultOrResults, keeping at most one of the two properties non-null. A
		/// null or empty list clears both, one item goes to ResultDescription, and two or more go
		/// to a new collection. For example, three descriptions give ResultDescription = null and
		/// ResultDescriptions with three items.
		/// </summary>
		public void SetResultOrResults(List<ResultDescription> results)
		{
			if (results == null || results.Count == 0)
			{
				ResultDescription = null;
				ResultDescriptions = null;
			}
			else if (results.Count() == 1)
			{
				ResultDescription = results.FirstOrDefault();
				ResultDescriptions = null;
			}
			else
			{
				ResultDescription = null;
				ResultDescriptions = new ResultDescriptionCollection(results);
			}
		}
	}

	// The XmlInclude and KnownType lists name the same subclasses so that XmlSerializer and
	// DataContractSerializer can both read and write the Settings property polymorphically. A new
	// subclass must be added to both lists, or that serializer rejects it.
	[DataContract]
	[XmlInclude(typeof(DoubleViewItemSettings))]
	[XmlInclude(typeof(MultiTrendViewItemSettings))]
	[XmlInclude(typeof(SpectrumViewItemSettings))]
	[XmlInclude(typeof(StringViewItemSettings))]
	[XmlInclude(typeof(MetaInfoViewItemSettings))]
	[XmlInclude(typeof(StatusViewItemSettings))]
	[XmlInclude(typeof(MappedViewItemSettings))]
	[XmlInclude(typeof(TableViewItemSettings))]
	[XmlInclude(typeof(CrossSectionViewItemSettings))]
	[XmlInclude(typeof(BarCrossSectionViewItemSettings))]
	[XmlInclude(typeof(XYViewItemSettings))]
	[XmlInclude(typeof(PolarViewItemSettings))]
	[XmlInclude(typeof(ClusteredTrendViewItemSettings))]
	[XmlInclude(typeof(StatisticsTableViewItemSettings))]
	[XmlInclude(typeof(PlateListViewItemSettings))]
	[XmlInclude(typeof(LoadResultTableViewItemSettings))]
	[XmlInclude(typeof(TimeRangeSelectorViewItemSettings))]
	[XmlInclude(typeof(ResultSelectorViewItemSettings))]
	[XmlInclude(typeof(ProductSelectorViewItemSettings))]
	[KnownType(typeof(DoubleViewItemSettings))]
	[KnownType(typeof(MultiTrendViewItemSettings))]
	[KnownType(typeof(SpectrumViewItemSettings))]
	[KnownType(typeof(StringViewItemSettings))]
	[KnownType(typeof(MetaInfoViewItemSettings))]
	[KnownType(typeof(StatusViewItemSettings))]
	[KnownType(typeof(MappedViewItemSettings))]
	[KnownType(typeof(TableViewItemSettings))]
	[KnownType(typeof(CrossSectionViewItemSettings))]
	[KnownType(typeof(BarCrossSectionViewItemSettings))]
	[KnownType(typeof(XYViewItemSettings))]
	[KnownType(typeof(PolarViewItemSettings))]
	[KnownType(typeof(ClusteredTrendViewItemSettings))]
	[KnownType(typeof(StatisticsTableViewItemSettings))]
	[KnownType(typeof(PlateListViewItemSettings))]
	[KnownType(typeof(LoadResultTableViewItemSettings))]
	[KnownType(typeof(TimeRangeSelectorViewItemSettings))]
	[KnownType(typeof(ResultSelectorViewItemSettings))]
	[KnownType(typeof(ProductSelectorViewItemSettings))]
	public abstract class ViewItemSettingBase : ICloneable<ViewItemSettingBase>
	{
		/// <summary>
		/// Creates and returns a deep copy of the object.
		/// </summary>
		/// <returns>A deep copy of the object.</returns>
		public abstract ViewItemSettingBase Clone();

		[DataMember(Name = "Version")]
		[XmlElement("Version")]
		public int Version { get; set; }

		object ICloneable.Clone()
		{
			return Clone();
		}
	}

	/// <summary>
	/// Exposes a settings type's attribute metadata as generic theme entries and option properties
	/// for editors, and applies edited option values back onto a settings instance.
	/// </summary>
	public static class ViewItemSettingReflector
	{
		/// <summary>
		/// Fixed list of font sizes offered by FontSize theme entries, boxed as objects to serve as
		/// the entry's available values.
		/// </summary>
		private static readonly object[] FontSizes = new double?[] { 8, 9, 10, 11, 12, 13, 14, 15, 16, 18, 20, 22, 24, 26, 28, 30, 32, 36, 40, 44, 48, 56, 64, 72, 80, 96 }.Cast<object>().ToArray();

		/// <summary>
		/// Lazy iterator, so the reflection runs only when the result is enumerated. An unsupported
		/// editor type throws at that point, after earlier entries have already been yielded. It
		/// yields nothing when the settings type has no property with the given overrides name.
		/// </summary>
		public static IEnumerable<ThemeEntry> GetThemeEntries(Type settingsType, string typeName = null, string themeOverridesPropertyName = "ThemeOverrides", string typeKeyDelimiter = ".", string keyBabelPrefix = "ThemeEntryLabel_", string categoryBabelPrefix = "ThemeEntryCategory_")
		{
			var themeOverridesProperty = settingsType.GetProperty(themeOverridesPropertyName);
			if (themeOverridesProperty == null)
				yield break;

			// Fallback to the settings type name if the type name wasn't specified.
			if (String.IsNullOrEmpty(typeName))
				typeName = settingsType.Name.Replace("ViewItemSettings", "");

			// Prepare the theme entry key prefix and category replacement prefix.
			var keyPrefix = typeName + typeKeyDelimiter;
			// Always joined with ".", unlike the key prefix, which uses typeKeyDelimiter. For
			// typeName "XY" and Category "Axis" with no BabelCategory, QualifiedCategory becomes
			// "XY.ThemeEntryCategory_Axis".
			var qualifiedCategoryPrefix = typeName + ".";

			// Now build theme entries for all theme entry attributes found.
			var attributes = Attribute.GetCustomAttributes(themeOverridesProperty, typeof(ThemeEntryDefinitionAttribute), true);
			// Attributes are searched with inherit set to true and are yielded in ascending
			// SortOrder.
			foreach (var attribute in attributes.OfType<ThemeEntryDefinitionAttribute>().OrderBy(x => x.SortOrder))
			{
				// For example, an attribute with Key "LineColor" on XYViewItemSettings gives the
				// key "XY.LineColor".
				var key = keyPrefix + attribute.Key;
				ThemeEntry entry;
				switch (attribute.EditorType)
				{
					// The three thickness editors share one value type and one description key.
					case ThemeEntryEditorType.Margin:
					case ThemeEntryEditorType.BorderThickness:
					case ThemeEntryEditorType.Padding:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(Thickness),
							Description = "ThemeEntryDescription_Margin"
						};
						break;
					case ThemeEntryEditorType.Color:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(System.Windows.Media.Color)
						};
						break;
					// The range for Double comes from the attribute; the other numeric editors
					// below use fixed ranges.
					case ThemeEntryEditorType.Double:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(double),
							MinValue = attribute.MinValue,
							MaxValue = attribute.MaxValue
						};
						break;
					case ThemeEntryEditorType.FontWeight:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(FontWeight)
						};
						break;
					case ThemeEntryEditorType.FontSize:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(double),
							AvailableValues = FontSizes
						};
						break;
					case ThemeEntryEditorType.LineStyle:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(StrokeStyle)
						};
						break;
					case ThemeEntryEditorType.LineThickness:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(double),
							MinValue = 1,
							MaxValue = 10
						};
						break;
					case ThemeEntryEditorType.PointSize:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(double),
							MinValue = 1,
							MaxValue = 100
						};
						break;
					case ThemeEntryEditorType.Opacity:
					case ThemeEntryEditorType.BarSize:
					case ThemeEntryEditorType.RelativePosition:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(double),
							MinValue = 0,
							MaxValue = 1
						};
						break;
					case ThemeEntryEditorType.ValuesPositionMode:
						entry = new ThemeEntry(key)
						{
							ValueType = typeof(ValuesPositionMode)
						};
						break;
					default:
						throw new NotSupportedException(String.Format("Unsupported ThemeEntryEditorType: '{0}'", attribute.EditorType));
				}
				// Explicit localization keys on the attribute win; otherwise the key is built from
				// the prefix plus the attribute's Category or Key.
				entry.Category = attribute.BabelCategory ?? categoryBabelPrefix + attribute.Category;
				entry.QualifiedCategory = qualifiedCategoryPrefix + entry.Category;
				entry.DisplayName = attribute.BabelKey ?? keyBabelPrefix + attribute.Key;
				entry.SortOrder = (uint)attribute.SortOrder;
				yield return entry;
			}
		}

		public static IEnumerable<IProperty> GetOptions(ViewItemSettingBase settings, bool withLiveOnly, bool withHistoryOnly, string keyBabelPrefix = "ViewItemOptionLabel_", string categoryBabelPrefix = "ViewItemOptionCategory_", string descriptionBabelPrefix = "ViewItemOptionDescription_")
		{
			// Only attributes declared directly on a property are considered (inherit is false),
			// and only public properties are searched.
			var properties = settings.GetType().GetProperties().Where(x => x.GetCustomAttributes(typeof(ViewItemOptionAttribute), false).Any()).ToList();
			foreach (var property in properties)
			{
				// A property may carry several option attributes; the first one whose in-process,
				// live-only and history-only flags and the other UserInterface flag all fit the
				// current mode is used. A property with no fitting attribute is skipped.
				var attribute = property.GetCustomAttributes(typeof(ViewItemOptionAttribute), false).OfType<ViewItemOptionAttribute>().FirstOrDefault(x => (
					(!x.IsInProcessOnly || UserInterface.IsInProcess) &&
					(!x.IsGarmerioOnly || UserInterface.IsGarmerio) &&
					(!x.IsLiveOnly || withLiveOnly) &&
					(!x.IsHistoryOnly || withHistoryOnly)
				));
				if (attribute == null)
					continue;

				// Without an explicit category, a property whose type name ends in "SyncMode" goes
				// to "View Linking" and every other one to "General".
				var category = attribute.Category ?? (property.PropertyType.Name.EndsWith("SyncMode") ? "View Linking" : "General");
				// TrendSigmaDisplay values are presented as a simpler enum that SetOption converts
				// back. Every other property is exposed with its own type and current value.
				IProperty option =
					(property.PropertyType == typeof(TrendSigmaDisplay))
				  ? ToSimplifiedSigmaProperty(property.Name, property.GetValue(settings, null) as TrendSigmaDisplay)
				  : new SimpleProperty(property.Name, property.PropertyType, property.GetValue(settings, null));
				option.DisplayName = attribute.BabelKey ?? keyBabelPrefix + property.Name;
				option.Category = attribute.BabelCategory ?? categoryBabelPrefix + category;
				// Null unless the attribute asks for a description. In that case an explicit
				// BabelDescription wins over the prefixed property name.
				option.Description = attribute.HasDescription ? attribute.BabelDescription ?? descriptionBabelPrefix + property.Name : null;
				// Attribute bounds are converted to double so the editor gets one numeric type,
				// whatever type the attribute stores.
				option.MinValue = attribute.MinValue == null ? (double?)null : Convert.ToDouble(attribute.MinValue);
				option.MaxValue = attribute.MaxValue == null ? (double?)null : Convert.ToDouble(attribute.MaxValue);
				option.EditorType = attribute.EditorType;
				option.AvailableValues = attribute.AvailableValues;
				yield return option;
			}
		}

		/// <summary>
		/// Returns the attribute's OnChange value so the caller knows what to refresh. It returns
		/// None, without changing anything, when the property is missing or has no fitting
		/// attribute.
		/// </summary>
		public static ViewItemOptionOnChange SetOption(ViewItemSettingBase settings, string propertyName, object value)
		{
			var property = settings.GetType().GetProperty(propertyName);
			if (property == null)
			{
				Logger.Warning("ViewItemSettingReflector.SetOption # property '" + propertyName + "' not found on settings of type '" + settings.GetType().Name + "'.");
				return ViewItemOptionOnChange.None;
			}

			// Unlike GetOptions, this filter ignores the live-only and history-only flags, so such
			// an option can still be written back regardless of the live and history mode.
			var attribute = property.GetCustomAttributes(typeof(ViewItemOptionAttribute), false).OfType<ViewItemOptionAttribute>().FirstOrDefault(x => (
				(!x.IsInProcessOnly || UserInterface.IsInProcess) &&
				(!x.IsGarmerioOnly || UserInterface.IsGarmerio)
			));
			if (attribute == null)
				return ViewItemOptionOnChange.None;

			// Turns the simplified enum from the editor back into a TrendSigmaDisplay before
			// assigning, because the property itself keeps the full type.
			if (property.PropertyType == typeof(TrendSigmaDisplay))
				value = FromSimplifiedSigmaPropertyValue(value);

			// The value must already be assignable to the property type; reflection does not
			// convert it here.
			property.SetValue(settings, value, null);
			return attribute.OnChange;
		}

		/// <summary>
		/// Only bounding lines with a factor of exactly 1, 2, 3 or 6 map to a band mode. A null
		/// display, another mode or a factor such as 4 shows as None.
		/// </summary>
		private static IProperty ToSimplifiedSigmaProperty(string propertyName, TrendSigmaDisplay sigmaDisplay)
		{
			var mode = SimplifiedSigmaDisplayMode.None;
			if (sigmaDisplay != null && sigmaDisplay.DisplayMode == TrendSigmaDisplayMode.BoundingLines)
			{
				if (sigmaDisplay.SigmaFactor == 1)
					mode = SimplifiedSigmaDisplayMode.Band1X;
				else if (sigmaDisplay.SigmaFactor == 2)
					mode = SimplifiedSigmaDisplayMode.Band2X;
				else if (sigmaDisplay.SigmaFactor == 3)
					mode = SimplifiedSigmaDisplayMode.Band3X;
				else if (sigmaDisplay.SigmaFactor == 6)
					mode = SimplifiedSigmaDisplayMode.Band6X;
			}
			return new SimpleProperty(propertyName, typeof(SimplifiedSigmaDisplayMode), mode);
		}

		/// <summary>
		/// Each band mode produces bounding lines with the matching factor, and None produces a
		/// default TrendSigmaDisplay. Any other enum value throws NotSupportedException.
		/// </summary>
		private static TrendSigmaDisplay FromSimplifiedSigmaPropertyValue(object propertyValue)
		{
			var mode = (SimplifiedSigmaDisplayMode)propertyValue;
			switch (mode)
			{
				case SimplifiedSigmaDisplayMode.None:
					return new TrendSigmaDisplay();
				case SimplifiedSigmaDisplayMode.Band1X:
					return new TrendSigmaDisplay
					{
						DisplayMode = TrendSigmaDisplayMode.BoundingLines,
						SigmaFactor = 1,
					};
				case SimplifiedSigmaDisplayMode.Band2X:
					return new TrendSigmaDisplay
					{
						DisplayMode = TrendSigmaDisplayMode.BoundingLines,
						SigmaFactor = 2,
					};
				case SimplifiedSigmaDisplayMode.Band3X:
					return new TrendSigmaDisplay
					{
						DisplayMode = TrendSigmaDisplayMode.BoundingLines,
						SigmaFactor = 3,
					};
				case SimplifiedSigmaDisplayMode.Band6X:
					return new TrendSigmaDisplay
					{
						DisplayMode = TrendSigmaDisplayMode.BoundingLines,
						SigmaFactor = 6,
					};
				default:
					throw new NotSupportedException(String.Format("Unknown SimplifiedSigmaDisplayMode {0}", mode));
			}
		}
	}

	/// <summary>
	/// A collection of settings per tab.
	/// </summary>
	[DataContract]
	public class ViewSetting : NotifyPropertyChangedImpl, ICloneable<ViewSetting>
	{
		/// <summary>
		/// Upper bounds for the grid size. The size setters clamp to them, and new views start at
		/// the maximum.
		/// </summary>
		public const int MaximumNumberOfColumns = 12;
		public const int MaximumNumberOfRows = 12;

		/// <summary>
		/// Starts as an empty collection, so a new view can be cloned and have items added without
		/// a null check.
		/// </summary>
		private ObservableCollection<ViewItemSetting> _viewItemSettings = new ObservableCollection<ViewItemSetting>();
		private string _name = String.Empty;
		private int _sizeX = MaximumNumberOfColumns;
		private int _sizeY = MaximumNumberOfRows;

		/// <summary>
		/// Gets or sets the view item settings.
		/// </summary>
		[DataMember]
		public ObservableCollection<ViewItemSetting> ViewItemSettings
		{
			get { return _viewItemSettings; }
			set
			{
				if (value == _viewItemSettings)
					return;
				_viewItemSettings = value;
				OnPropertyChanged("ViewItemSettings");
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		[DataMember]
		public string Name
		{
			get { return _name; }
			set
			{
				if (value == _name)
					return;
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Gets or sets the size x.
		/// </summary>
		[DataMember]
		public int SizeX
		{
			get { return _sizeX; }
			set
			{
				if (value == _sizeX)
					return;
				// Clamps into 1..12, so 20 becomes 12 and 0 or a negative value becomes 1. The
				// second comparison skips the event when clamping lands on the current size.
				var x = System.Math.Max(System.Math.Min(value, MaximumNumberOfColumns), 1);
				if (x == _sizeX)
					return;
				_sizeX = x;
				OnPropertyChanged("SizeX");
			}
		}

		/// <summary>
		/// Gets or sets the size y.
		/// </summary>
		[DataMember]
		public int SizeY
		{
			get { return _sizeY; }
			set
			{
				if (value == _sizeY)
					return;
				// Same clamp as SizeX, against the row maximum.
				var y = System.Math.Max(System.Math.Min(value, MaximumNumberOfRows), 1);
				if (y == _sizeY)
					return;
				_sizeY = y;
				OnPropertyChanged("SizeY");
			}
		}

		/// <summary>
		/// Gets or sets the window.
		/// </summary>
		[DataMember]
		public string Window { get; set; }

		/// <summary>
		/// Gets or sets whether this view may contain historic content.
		/// </summary>
		[DataMember]
		public bool IsHistorical { get; set; }

		/// <summary>
		/// Each item is cloned with its Id kept, and the sizes pass through the clamping setters.
		/// ViewItemSettings must not be null here.
		/// </summary>
		public ViewSetting Clone()
		{
			return new ViewSetting
			{
				Name = Name,
				SizeX = SizeX,
				SizeY = SizeY,
				ViewItemSettings = new ObservableCollection<ViewItemSetting>(ViewItemSettings.Select(x => x.Clone())),
				Window = Window,
				IsHistorical = IsHistorical,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}

	/// <summary>
	/// Serializes as a "ViewSettingCollection" root whose elements are named "ViewSetting", for
	/// both DataContract and XML serialization.
	/// </summary>
	[CollectionDataContract(Name = "ViewSettingCollection", ItemName = "ViewSetting")]
	[XmlRoot("ViewSettingCollection")]
	public class ViewSettingCollection : ComponentCollection<ViewSetting>
	{
		public ViewSettingCollection()
		{
		}

		/// <summary>
		/// Fills the collection from an existing sequence through the base class.
		/// </summary>
		public ViewSettingCollection(IEnumerable<ViewSetting> items) : base(items)
		{
		}
	}

	/// <summary>
	/// A saved view definition stored as one XML file named after its Id. Load, Save and Delete all
	/// derive that name the same way.
	/// </summary>
	[DataContract]
	public class ViewTemplate : ICloneable<ViewTemplate>
	{
		private static XmlSerializer _serializer;

		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		/// Not written to XML. Load sets it from its caller instead, so whether a template is built
		/// in depends on where it was loaded from.
		/// </summary>
		[DataMember]
		[XmlIgnore]
		public bool IsBuiltIn { get; set; }

		[DataMember]
		public bool IsHistorical { get; set; }

		[DataMember]
		public ViewSetting Definition { get; set; }

		[DataMember]
		public NamedByteData Preview { get; set; }

		/// <summary>
		/// Definition is deep-cloned; the Id is kept, so the copy maps to the same file name.
		/// </summary>
		public ViewTemplate Clone()
		{
			return new ViewTemplate
			{
				Id = Id,
				IsBuiltIn = IsBuiltIn,
				IsHistorical = IsHistorical,
				Definition = Definition != null ? Definition.Clone() : null,
				Preview = Preview
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Created on first use and then reused, with the toolkit's known types registered so the
		/// polymorphic item settings can be read and written.
		/// </summary>
		public static XmlSerializer Serializer
		{
			get { return (_serializer ?? (_serializer = new XmlSerializer(typeof(ViewTemplate), ReflectionCache.GetKnownTypes(ReflectionScope.ToolKit).ToArray()))); }
		}

		/// <summary>
		/// Takes ownership of the stream and disposes it when done. It throws InvalidDataException
		/// unless the file name without its extension equals Id.ToString(), the hyphenated Guid
		/// form that Save uses.
		/// </summary>
		public static ViewTemplate Load(Stream stream, string viewTemplateFile, bool isBuiltIn)
		{
			using (stream)
			{
				var viewTemplate = Serializer.Deserialize<ViewTemplate>(stream);
				viewTemplate.IsBuiltIn = isBuiltIn;
				if (Path.GetFileNameWithoutExtension(viewTemplateFile) != viewTemplate.Id.ToString())
					throw new InvalidDataException("View template's Id does not match it's file name.");
				return viewTemplate;
			}
		}

		public void Save(IDirectoryRepository repository)
		{
			// The file name is the Guid in its default string form plus ".ovtx", the same name
			// Load checks and Delete removes.
			using (var stream = repository.Write(string.Format("{0}.ovtx", Id)))
			{
				Serializer.Serialize(stream, this);
			}
		}

		public void Delete(IDirectoryRepository repository)
		{
			repository.DeleteFile(string.Format("{0}.ovtx", Id));
		}
	}
}
