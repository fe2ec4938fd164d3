/*
 * One named theme value with three layers: the local Value, which is UnsetValue when not set;
 * DefaultValue, taken from the nearest inherited entry; and EffectiveValue, which is the local
 * value if set and otherwise the default. Setting Value runs UpdateValues. A changed
 * EffectiveValue notifies the owning theme, which recomputes dependent entries in children and
 * overriders, so changes ripple down the tree. A key such as "Chart.Color" splits into
 * OverrideThemeKey "Chart" and PropertyKey "Color". The entry also carries editor metadata through
 * IProperty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Themeing
{
  [DebuggerDisplay("Name = {Name}")]
  public class ThemeEntry : IProperty, INotifyPropertyChanged
  {
    // ================================================================================
    // unset value

    public static readonly object UnsetValue;

    // ================================================================================
    // Theme

    public Theme3Base Theme3Base { get; internal set; }

    // ================================================================================
    // Key

    public string Key { get; }

    // ================================================================================
    // OverrideThemeKey

    public string OverrideThemeKey { get; }

    // ================================================================================
    // PropertyKey

    public string PropertyKey { get; }

    // ================================================================================
    // Descriptor

    public PropertyDescriptor Descriptor { get; }

    // ================================================================================
    // Parent

    public ThemeEntry Parent
    {
      get
      {
        if (Theme3Base == null)
        {
          return null;
        }

        // Walks the owning theme's ancestors and returns the nearest entry with the same full key,
        // or null.
        for (Theme3Base parentTheme = Theme3Base.Parent; (parentTheme != null); parentTheme = parentTheme.Parent)
        {
          // For an overrider's entry, each ancestor beyond the immediate parent is first asked for
          // its own overrider of the same name. For example, entry "Chart.Color" in overrider
          // Chart of theme U, which is based on B, checks U["Chart.Color"], then B's Chart
          // overrider, then B["Chart.Color"].
          if ((Theme3Base.Type == ThemeType.Override) && (parentTheme != Theme3Base.Parent))
          {
            ThemeEntry parentEntry = parentTheme.GetOverrider(Theme3Base.Name)?[Key];
            if (parentEntry != null)
            {
              return parentEntry;
            }
          }
          ThemeEntry parentEntry2 = parentTheme[Key];
          if (parentEntry2 != null)
          {
            return parentEntry2;
          }
        }

        return null;
      }
    }

    // ================================================================================
    // ValueType

    public Type ValueType { get; set; }

    // ================================================================================
    // Value

    private object _value = UnsetValue;

    // ================================================================================
    // EffectiveValue

    private object _effectiveValue;

    public object EffectiveValue
    {
      get { return _effectiveValue; }
      set
      {
        // Equal values return early, which stops needless notifications and cascades; a change
        // between null and non-null always counts.
        if ((value == _effectiveValue) || ((_effectiveValue != null) && (value != null) && (_effectiveValue.Equals(value)))) { return; }
        _effectiveValue = value;
        OnPropertyChanged("EffectiveValue");
        // The theme is told after the entry's own event, so it can recompute the entries that
        // depend on this one.
        Theme3Base?.OnEntryEffectiveValueChanged(this);
      }
    }

    // ================================================================================
    // UpdateValues

    public void UpdateValues()
    {
      // DefaultValue must be refreshed before EffectiveValue is chosen. For example, with no local
      // value and a parent effective value of Red, both become Red; once the local value is Blue,
      // EffectiveValue becomes Blue while DefaultValue stays Red.
      ThemeEntry parentEntry = Parent;
      DefaultValue = parentEntry?.EffectiveValue;
      EffectiveValue = (Value != UnsetValue) ? Value : DefaultValue;
    }

    // ================================================================================
    // DefaultValue

    private object _defaultValue;

    public object DefaultValue
    {
      get { return _defaultValue; }
      set
      {
        if ((value == _defaultValue) || ((_defaultValue != null) && (value != null) && (_defaultValue.Equals(value)))) { return; }
        _defaultValue = value;
        OnPropertyChanged("DefaultValue");
      }
    }

    // ================================================================================
    // Value

    public object Value
    {
      get { return _value; }
      set
      {
        // Uses the same equality rule as EffectiveValue, so assigning an equal value triggers no
        // recomputation.
        if ((value == _value) || ((_value != null) && (value != null) && (_value.Equals(value)))) { return; }
        _value = value;
        OnPropertyChanged("Value");
        UpdateValues();
      }
    }

    // ================================================================================
    // Constructor

    public ThemeEntry(string key)
    {
      Key = key;
      // The key is split at its first dot, and only when that dot is past position 0.
      // "Chart.Axis.Color" gives "Chart" and "Axis.Color", while ".Color" keeps the whole key as
      // PropertyKey and has no prefix.
      int index = key.IndexOf('.');
      OverrideThemeKey = (index > 0) ? Key.Substring(0, index) : null;
      PropertyKey = (index > 0) ? Key.Substring(index + 1) : Key;
      // The descriptor is named by PropertyKey, so the prefixed and unprefixed forms share one
      // property name.
      Descriptor = new ThemeEntryPropertyDescriptor(Key, PropertyKey, this);
    }

    // ================================================================================
    // Constructor

    public ThemeEntry(string key, object value)
      : this(key)
    {
      // Runs before any theme owns the entry, so Parent is null, DefaultValue stays null and
      // EffectiveValue becomes the given value.
      Value = value;
    }

    // ================================================================================
    // OnPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // ================================================================================
    // Clone

    public ThemeEntry Clone()
    {
      // Copies the key, local value and metadata but not the owning theme, so the clone is unowned
      // and can be added to a theme.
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
        AvailableValues = AvailableValues,
        FileExtensions = FileExtensions,
      };
    }

    // ================================================================================
    // Implementation of IProperty

    public string Name
    {
      // Name is the full Key, and assignments to it are ignored.
      get { return Key; }
      set { }
    }

    public Type Type
    {
      get { return ValueType; }
    }

    public bool IsOptional
    {
      // Always reports true, and assignments are ignored.
      get { return true; }
      set { }
    }

    // ================================================================================
    // Category

    public string Category { get; set; }

    // ================================================================================
    // QualifiedCategory

    public string QualifiedCategory { get; set; }

    // ================================================================================
    // Description

    public string Description { get; set; }

    // ================================================================================
    // DisplayName

    public string DisplayName { get; set; }

    // ================================================================================
    // EditorHint

    public object EditorHint { get; set; }

    // ================================================================================
    // IsLocalized

    public bool IsLocalized { get; set; }

    // ================================================================================
    // IsReadOnly

    public bool IsReadOnly { get; set; }

    // ================================================================================
    // IsVisible

    private bool _isVisible = true;

    public bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        // Raises IsVisible only on an actual change.
        if (value == _isVisible) { return; }
        _isVisible = value;
        OnPropertyChanged("IsVisible");
      }
    }

    // ================================================================================
    // MinValue

    public double? MinValue { get; set; }

    // ================================================================================
    // MaxValue

    public double? MaxValue { get; set; }

    // ================================================================================
    // SortOrder

    public uint SortOrder { get; set; }

    // ================================================================================
    // EditorType

    public EditorType EditorType { get; set; }

    // ================================================================================
    // AvailableValues

    public object[] AvailableValues { get; set; }

    // ================================================================================
    // FileExtensions

    public string[] FileExtensions { get; set; }

    // ================================================================================
    // UpdateMetaInformation

    public void UpdateMetaInformation(ThemeEntry fromEntry)
    {
      // Copies the metadata only; the key, local value and owning theme stay as they are.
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
      AvailableValues = fromEntry.AvailableValues;
      FileExtensions = fromEntry.FileExtensions;
    }
  }
}
