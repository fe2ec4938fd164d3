/*
 * Read-only property descriptor for theme entries, named by the entry's PropertyKey. GetValue
 * resolves that name against whichever theme it receives rather than the stored entry, so one
 * descriptor yields the right value for any theme in the hierarchy. Setting and resetting do
 * nothing, and no value is marked for serialization.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.Themeing
{
  public class ThemeEntryPropertyDescriptor : PropertyDescriptor
  {
    // ================================================================================
    // _key

    private readonly string _key;

    // ================================================================================
    // _entry

    private readonly ThemeEntry _entry;

    // ================================================================================
    // Constructor

    public ThemeEntryPropertyDescriptor(string key, string name, ThemeEntry entry)
      : base(name, new Attribute[0])
    {
      _key = key;
      _entry = entry;
    }

    // ================================================================================
    // CanResetValue

    public override bool CanResetValue(object component)
    {
      return false;
    }

    // ================================================================================
    // ResetValue

    public override void ResetValue(object component)
    { }

    // ================================================================================
    // GetValue

    public override object GetValue(object component)
    {
      // Any component that is not a theme yields null.
      Theme3Base effectiveTheme = component as Theme3Base;
      if (effectiveTheme != null)
      {
        if (effectiveTheme.Type == ThemeType.Override)
        {
          // An overrider looks up the prefixed name in its own entries, then in same-named
          // overriders from its grandparent upwards. For example, overrider Chart of theme U,
          // based on B, checks Chart["Chart.Color"], then B's Chart overrider, and finally plain
          // "Color" in U and B.
          string qualifiedName = effectiveTheme.Name + "." + Name;

          ThemeEntry entryInOwnHierarchy = effectiveTheme[qualifiedName];
          if (entryInOwnHierarchy != null)
          {
            return entryInOwnHierarchy.EffectiveValue;
          }

          for (Theme3Base parentTheme = effectiveTheme.Parent.Parent; (parentTheme != null); parentTheme = parentTheme.Parent)
          {
            Theme3Base overriderTheme = parentTheme.GetOverrider(effectiveTheme.Name);
            if (overriderTheme != null)
            {
              ThemeEntry entryInOtherHierarchy = overriderTheme[qualifiedName];
              if (entryInOtherHierarchy != null)
              {
                return entryInOtherHierarchy.EffectiveValue;
              }
            }
          }
        }
        else
        {
          // A regular theme first checks its own entry under the plain name.
          ThemeEntry entry = effectiveTheme[Name];
          if (entry != null)
          {
            return entry.EffectiveValue;
          }
        }

        // Falls back to plain-named entries in the ancestors, and the nearest match wins.
        for (effectiveTheme = effectiveTheme.Parent; effectiveTheme != null; effectiveTheme = effectiveTheme.Parent)
        {
          ThemeEntry entry = effectiveTheme[Name];
          if (entry != null)
          {
            return entry.EffectiveValue;
          }
        }
      }

      // Null when no theme in the chain defines the name.
      return null;
    }

    // ================================================================================
    // SetValue

    public override void SetValue(object component, object value)
    { }

    // ================================================================================
    // ShouldSerializeValue

    public override bool ShouldSerializeValue(object component)
    {
      return false;
    }

    // ================================================================================
    // ComponentType

    public override Type ComponentType
    {
      get { return typeof(Theme3Base); }
    }

    // ================================================================================
    // IsReadOnly

    public override bool IsReadOnly
    {
      get { return true; }
    }

    // ================================================================================
    // PropertyType

    public override Type PropertyType
    {
      get { return typeof(object); }
    }

    // ================================================================================
    // SupportsChangeEvents

    public override bool SupportsChangeEvents
    {
      // Reported as true because the theme raises PropertyChanged using the descriptor's name.
      get { return true; }
    }
  }
}
