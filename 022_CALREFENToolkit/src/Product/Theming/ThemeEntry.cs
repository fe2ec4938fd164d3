/*
 * A single named theme setting whose effective value is its own value or, when unset, the
 * effective value inherited from a matching entry in a parent theme. Setting Value calls
 * UpdateValues, which resolves Parent, stores the inherited value in DefaultValue and recomputes
 * EffectiveValue. Every value setter does nothing when the new value is equal to the old one. A
 * real change raises PropertyChanged, and for EffectiveValue it also notifies the owning theme.
 * Metadata such as category, limits and editor settings is copied unchanged between entries.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Product.Theming
{
  [DebuggerDisplay("Name = {Name}")]
  public class ThemeEntry : IProperty, INotifyPropertyChanged
  {
    public static readonly object UnsetValue;

    private object _effectiveValue;
    private object _defaultValue;
    private object _value = UnsetValue;
    private bool _isVisible = true;

    public Theme3Base Theme3Base { get; internal set; }
    public string Key { get; }
    public string OverrideThemeKey { get; }
    public string PropertyKey { get; }
    public PropertyDescriptor Descriptor { get; }

    /// <summary>
    /// The key is split at its first dot: "Dark.FontSize" gives OverrideThemeKey "Dark" and
    /// PropertyKey "FontSize", while a key without a dot, or one starting with a dot, keeps the
    /// whole key as PropertyKey.
    /// </summary>
    public ThemeEntry(string key)
    {
      Key = key;
      var index = key.IndexOf('.');
      OverrideThemeKey = index > 0 ? Key.Substring(0, index) : null;
      PropertyKey = index > 0 ? Key.Substring(index + 1) : Key;
      Descriptor = new ThemeEntryPropertyDescriptor(Key, PropertyKey, this);
    }

    /// <summary>
    /// Value is set before any theme is assigned, so Parent is null here and the effective value
    /// becomes the given value.
    /// </summary>
    public ThemeEntry(string key, object value) : this(key)
    {
      Value = value;
    }

    /// <summary>
    /// Walks up from the owning theme's parent and returns the first entry found under the same
    /// full Key. For an override theme, every ancestor above the direct parent is first searched
    /// for its own overrider with this theme's name.
    /// </summary>
    public ThemeEntry Parent
    {
      get
      {
        if (Theme3Base == null) return null;
        for (var theme = Theme3Base.Parent; theme != null; theme = theme.Parent)
        {
          ThemeEntry entry;
          if (Theme3Base.Type == ThemeType.Override && theme != Theme3Base.Parent)
          {
            // use the replaced theme with the corrects name if there is one
            var overrideTheme = theme.GetOverrider(Theme3Base.Name);
            // this might only be the case in a design service/theme context
            // when it's not possible to retrieve the base theme of an override theme.
            if (overrideTheme != null)
              entry = overrideTheme[Key];
            else
              entry = null;
            if (entry != null) return entry;
          }
          entry = theme[Key];
          if (entry != null) return entry;
        }
        return null;
      }
    }

    #region IProperty

    public string Name
    {
      // The name is always the key; assignments are ignored.
      get => Key;
      set { }
    }

    public Type Type => ValueType;
    public Type ValueType { get; set; }

    public bool IsOptional
    {
      // Always reports true; assignments are ignored.
      get => true;
      set { }
    }

    #endregion

    #region Meta

    public string Category { get; set; }
    public string QualifiedCategory { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }

    public bool IsLocalized { get; set; }

    public bool IsReadOnly { get; set; }

    public bool IsVisible
    {
      get => _isVisible;
      set
      {
        // PropertyChanged fires only on an actual change.
        if (value == _isVisible)
          return;
        _isVisible = value;
        OnPropertyChanged("IsVisible");
      }
    }

    public double? MinValue { get; set; }

    public double? MaxValue { get; set; }

    public uint SortOrder { get; set; }

    public EditorType EditorType { get; set; }

    public object EditorHint { get; set; }

    public object[] AvailableValues { get; set; }

    public string[] FileExtensions { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;

    public void UpdateMetaInformation(ThemeEntry fromEntry)
    {
      // Only metadata is copied: Key, Value and the owning theme stay as they are, and the array
      // references are shared, not copied.
      ValueType = fromEntry.ValueType;
      Category = fromEntry.Category;
      QualifiedCategory = fromEntry.QualifiedCategory;
      Description = fromEntry.Description;
      DisplayName = fromEntry.DisplayName;
      IsLocalized = fromEntry.IsLocalized;
      IsReadOnly = fromEntry.IsReadOnly;
      IsVisible = fromEntry.IsVisible;
      MinValue = fromEntry.MinValue;
      MaxValue = fromEntry.MaxValue;
      SortOrder = fromEntry.SortOrder;
      EditorType = fromEntry.EditorType;
      EditorHint = fromEntry.EditorHint;
      AvailableValues = fromEntry.AvailableValues;
      FileExtensions = fromEntry.FileExtensions;
    }

    #endregion

    public object EffectiveValue
    {
      get => _effectiveValue;
      set
      {
        // Equal values are skipped by reference or by Equals, so boxed value types with the same
        // content raise no event.
        if (value == _effectiveValue || _effectiveValue != null && value != null && _effectiveValue.Equals(value))
          return;

        _effectiveValue = value;
        OnPropertyChanged("EffectiveValue");
        // The owning theme is told last, after listeners of this entry have seen the new value.
        Theme3Base?.OnEntryEffectiveValueChanged(this);
      }
    }

    public void UpdateValues()
    {
      var parentEntry = Parent;
      // DefaultValue must be set first because EffectiveValue falls back to it: with no Value and
      // a parent showing 12, both become 12.
      DefaultValue = parentEntry != null ? parentEntry.EffectiveValue : null;
      EffectiveValue = Value != UnsetValue ? Value : DefaultValue;
    }

    public object DefaultValue
    {
      get => _defaultValue;
      set
      {
        if (value == _defaultValue || _defaultValue != null && value != null && _defaultValue.Equals(value))
          return;

        _defaultValue = value;
        OnPropertyChanged("DefaultValue");
      }
    }

    #region Value

    public object Value
    {
      get => _value;
      set
      {
        if (value == _value || _value != null && value != null && _value.Equals(value))
          return;

        _value = value;
        OnPropertyChanged("Value");
        // Every real change to Value recomputes DefaultValue and EffectiveValue at once.
        UpdateValues();
      }
    }

    #endregion

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public ThemeEntry Clone()
    {
      // The clone gets Key, Value and metadata but no owning theme, so its Parent is null until it
      // is assigned to a theme.
      return new ThemeEntry(Key, Value)
      {
        ValueType = ValueType,
        Category = Category,
        QualifiedCategory = QualifiedCategory,
        Description = Description,
        DisplayName = DisplayName,
        IsLocalized = IsLocalized,
        IsReadOnly = IsReadOnly,
        IsVisible = IsVisible,
        MinValue = MinValue,
        MaxValue = MaxValue,
        SortOrder = SortOrder,
        EditorType = EditorType,
        EditorHint = EditorHint,
        AvailableValues = AvailableValues,
        FileExtensions = FileExtensions
      };
    }
  }
}
