/*
 * Abstract base of the theme tree. It declares the members that Theme2 implements and holds the
 * state that themes read from each other: children as weak references, entries both by key and in
 * insertion order, override sub-themes by prefix, and cached property descriptors. The fields are
 * protected internal so that one theme can read or reset another theme's entries and caches, as
 * AddChild, RemoveChild, GetProperties and OnEntryEffectiveValueChanged do.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CALREFEN.Themeing
{
  public abstract class Theme3Base
  {
    // ================================================================================
    // Type

    public abstract ThemeType Type { get; protected internal set; }

    // ================================================================================
    // Name

    public abstract string Name { get; set; }

    // ================================================================================
    // Parent

    public abstract Theme3Base Parent { get; protected internal set; }

    // ================================================================================
    // Children

    public abstract IEnumerable<Theme3Base> Children { get; }

    // ================================================================================
    // Key

    public abstract string Key { get; }

    // ================================================================================
    // AddEntry

    public abstract void AddEntry(ThemeEntry entry);

    // ================================================================================
    // AddEntries

    public void AddEntries(IEnumerable<ThemeEntry> entries)
    {
      // Adds the entries one at a time through AddEntry. If one of them throws, for example
      // because of a duplicate key or an entry already owned by a theme, the entries before it
      // stay added.
      foreach (ThemeEntry entry in entries)
      {
        AddEntry(entry);
      }
    }
    
    // ================================================================================
    // Entries

    public abstract IEnumerable<ThemeEntry> Entries { get; }

    // ================================================================================
    // this[]

    public abstract ThemeEntry this[string key] { get; }

    // ================================================================================
    // GetOverrider
    public abstract Theme3Base GetOverrider(string name);

    // ================================================================================
    // GetSerializedDictionaryWithLocalValues

    public abstract string GetSerializedDictionaryWithLocalValues(bool returnNullIfDictionaryIsEmpty);

    // ================================================================================
    // LoadFromThemeFile

    public abstract void LoadFromThemeFile(string path, Dictionary<string, Theme3Base> knownThemes);

    // ================================================================================
    // LoadLocalValuesFromSerializedDictionary

    public abstract void LoadLocalValuesFromSerializedDictionary(string serializedDictionary, bool setUnsetValueIfNotInDictionary);

    // ================================================================================
    // SaveAsThemeFile

    public abstract void SaveAsThemeFile(string path);

    // ================================================================================
    // AddChild

    public abstract void AddChild(Theme3Base child);

    // ================================================================================
    // RemoveChild

    public abstract void RemoveChild(Theme3Base child);

    // ================================================================================
    // InvalidateProperties

    protected internal abstract void InvalidateProperties();

    // ================================================================================
    // OnPropertyChanged

    protected internal abstract void OnPropertyChanged(string propertyName);

    // ================================================================================
    // OnEntryEffectiveValueChanged

    protected internal abstract void OnEntryEffectiveValueChanged(ThemeEntry entry);

    /// <summary>
    /// Dead references are only pruned when a child is added, so this list can hold collected
    /// targets.
    /// </summary>
    protected internal readonly List<System.WeakReference> _children = new List<System.WeakReference>();
    /// <summary>
    /// Must stay in step with _entriesList; AddEntry and LoadFromDictionary update both collections
    /// together.
    /// </summary>
    protected internal readonly Dictionary<string, ThemeEntry> _entries = new Dictionary<string, ThemeEntry>();
    protected internal readonly List<ThemeEntry> _entriesList = new List<ThemeEntry>();
    /// <summary>
    /// Keyed by the key prefix before the dot, such as "Chart" for "Chart.Color".
    /// </summary>
    protected internal readonly Dictionary<string, Theme3Base> _overriders = new Dictionary<string, Theme3Base>();

    /// <summary>
    /// Null means stale; GetProperties rebuilds it on demand.
    /// </summary>
    protected internal PropertyDescriptorCollection _properties;
    /// <summary>
    /// Built together with _properties, and maps each descriptor name to the first descriptor found
    /// for it.
    /// </summary>
    internal Dictionary<string, PropertyDescriptor> _themeEntryPropertyDescriptorsByName;

    protected Theme3Base() { }
  }
}
