using System;
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product.Theming
{
  /// <summary>
  /// Provides flat property access to <see cref="ThemeEntry" /> values with automatic bindings in designers.
  /// This class is part of the CALREFEN API and might change in any future version.
  /// </summary>
  public class ThemeEntryPropertyDescriptor : PropertyDescriptor
  {
    private readonly string _key;
    private readonly ThemeEntry _entry;

    /// <summary>
    /// Creates a new instance of the <see cref="ThemeEntryPropertyDescriptor" />.
    /// </summary>
    /// <param name="key">Identifies the theme entry. </param>
    /// <param name="name">Designer property name.</param>
    /// <param name="entry">Related theme entry.</param>
    public ThemeEntryPropertyDescriptor(string key, string name, ThemeEntry entry)
      : base(name, new Attribute[0])
    {
      _key = key;
      _entry = entry;
    }

    public override bool CanResetValue(object component)
    {
      // Values are read-only through the designer, so reset and set do nothing.
      return false;
    }

    public override void ResetValue(object component)
    {
    }

    /// <summary>
    /// Gets the value of the selected theme entry.
    /// </summary>
    /// <param name="component">Value of this theme is read-out.</param>
    /// <returns>Value of the passed theme entry.</returns>
    public override object GetValue(object component)
    {
      var theme = component as Theme3Base;
      if (theme != null)
      {
        if (theme.Type == ThemeType.Override)
        {
          // Entries inside an override theme are stored under "ThemeName.Property", so the lookup
          // key is rebuilt from the descriptor's bare name.
          var fullKey = theme.Name + "." + Name;
          // within override theme get via name
          var entry = theme[fullKey];
          if (entry != null) return entry.EffectiveValue;
          // within used base theme's hierarchy get via searching for replaced theme bu name.
          for (var searchTheme = theme.Parent.Parent; searchTheme != null; searchTheme = searchTheme.Parent)
          {
            var overrideTheme = searchTheme.GetOverrider(theme.Name);
            if (overrideTheme == null) continue;
            var keyEntry = overrideTheme[fullKey];
            if (keyEntry != null) return keyEntry.EffectiveValue;
          }
        }
        else
        {
          var entry = theme[Name];
          if (entry != null) return entry.EffectiveValue;
        }

        // not found until here, search default hierarchy
        theme = theme.Parent;
        for (; theme != null; theme = theme.Parent)
        {
          var entry = theme[Name];
          if (entry != null) return entry.EffectiveValue;
        }
      }
      return null;
    }

    public override void SetValue(object component, object value)
    {
    }

    public override bool ShouldSerializeValue(object component)
    {
      return false;
    }

    /// <summary>
    /// Gets the component type the property is bound to.
    /// </summary>
    public override Type ComponentType => typeof(Theme3Base);

    /// <summary>
    /// Gets a value indicating whether this property descriptor is read-only.
    /// </summary>
    public override bool IsReadOnly => true;

    /// <summary>
    /// Gets the data type of the property represented by this descriptor object.
    /// </summary>
    public override Type PropertyType => typeof(object);

    /// <summary>
    /// Gets a value indicating whether this property descriptor supports change events.
    /// </summary>
    public override bool SupportsChangeEvents => true;
  }
}
