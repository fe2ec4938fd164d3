/*
 * Models one theme in a tree of themes: each theme holds ThemeEntry values keyed by string,
 * inherits missing values from its Parent chain, and tracks its children through weak references.
 * An entry whose key has a dotted prefix, such as "Chart.Color", also gets a placeholder in an
 * Override child named after the prefix, kept in _overriders. When an entry's effective value
 * changes, OnEntryEffectiveValueChanged makes dependent entries in children and overriders
 * recompute, and raises PropertyChanged for the affected names. Through ICustomTypeDescriptor,
 * GetProperties exposes the effective entries as a cached collection that tree changes must
 * invalidate. Values load from ResourceDictionary objects, XAML strings and XML theme files, and
 * save back to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Themeing
{
  public class Theme2 : Theme3Base, INotifyPropertyChanged, ICustomTypeDescriptor
  {
    // ================================================================================
    // Type

    public sealed override ThemeType Type { get; protected internal set; }

    // ================================================================================
    // Name

    public sealed override string Name { get; set; }

    // ================================================================================
    // Parent

    public sealed override Theme3Base Parent { get; protected internal set; }

    // ================================================================================
    // Location

    public string Location { get; private set; }

    // ================================================================================
    // Key

    public sealed override string Key
    {
      // User themes are identified by Location and all others by Name. For example, a User theme
      // loaded from "a.xml" has the key "UserTheme:a.xml", and an Override theme named "Chart" has
      // "OverrideTheme:Chart".
      get { return string.Format("{0}Theme:{1}", Type, (Type == ThemeType.User ? Location : Name)); }
    }

    /// <summary>
    /// Returns everything after the first colon, so "UserTheme:a:b" gives "a:b". A key without a
    /// colon is returned whole, because IndexOf yields -1 and the substring then starts at 0.
    /// </summary>
    public static string GetNameOrLocationFromKey(string key)
    {
      return key.Substring(key.IndexOf(':') + 1);
    }

    // ================================================================================
    // Children

    public override IEnumerable<Theme3Base> Children
    {
      // Only children that are still alive are yielded. A collected child simply disappears, while
      // its dead reference stays in _children until the next AddChild prunes it.
      get { return _children.Select(x => x.Target as Theme3Base).Where(x => x != null); }
    }

    // ================================================================================
    // IsEmpty

    public bool IsEmpty
    {
      // Counts local entries only, so a theme that inherits every value from its Parent still
      // reports empty.
      get { return (_entries.Count == 0); }
    }

    // ================================================================================
    // AddChild

    public sealed override void AddChild(Theme3Base child)
    {
      // Dead weak references are pruned before adding. The i-- makes the loop re-examine the slot
      // that RemoveAt just shifted a later element into.
      for (int i = 0; i < _children.Count; i++)
      {
        if (!_children[i].IsAlive)
        {
          _children.RemoveAt(i--);
        }
      }

      // The child is held weakly, so being a child does not keep a theme alive; something else
      // must reference it, or it drops out of Children.
      _children.Add(new WeakReference(child));
      // Parent must be set before the updates below, because ThemeEntry.Parent walks the theme's
      // Parent chain to find the inherited default.
      child.Parent = this;
      child.InvalidateProperties();
      // Recomputes every local entry of the child, and of its overriders, against the new
      // ancestry, whose effective values may differ from the old one.
      foreach (ThemeEntry entry in child._entries.Values)
      {
        entry.UpdateValues();
      }
      foreach (Theme3Base overrider in child._overriders.Values)
      {
        foreach (ThemeEntry entry in overrider._entries.Values)
        {
          entry.UpdateValues();
        }
      }
      // An empty property name tells bindings that every property of the child may have changed,
      // since its whole set of inherited values can be new.
      child.OnPropertyChanged("");
      foreach (Theme3Base overrider in child._overriders.Values)
      {
        overrider.OnPropertyChanged("");
      }
    }

    // ================================================================================
    // RemoveChild

    public override void RemoveChild(Theme3Base child)
    {
      // Clears the child's Parent and its cached descriptors; the child's entry values are not
      // recomputed here. Only the first reference whose target is this child is removed, and if
      // none matches, the list is left as it is.
      child.Parent = null;
      child._properties = null;
      for (int i = 0; i < _children.Count; i++)
      {
        if (_children[i].Target == child)
        {
          _children.RemoveAt(i);
          break;
        }
      }
    }

    // ================================================================================
    // InvalidateProperties

    protected internal override void InvalidateProperties()
    {
      // Works recursively, because every descendant and overrider builds its descriptor set from
      // entries inherited through this theme. Both caches are rebuilt on the next GetProperties
      // call.
      _properties = null;
      _themeEntryPropertyDescriptorsByName = null;
      foreach (Theme3Base child in Children)
      {
        child.InvalidateProperties();
      }
      foreach (Theme3Base overrider in _overriders.Values)
      {
        overrider.InvalidateProperties();
      }
    }

    // ================================================================================
    // GetOverrider

    public override Theme3Base GetOverrider(string name)
    {
      Theme3Base retVal;
      // Returns null when no overrider with this prefix exists.
      _overriders.TryGetValue(name, out retVal);
      return retVal;
    }

    // ================================================================================
    // Entries

    public override IEnumerable<ThemeEntry> Entries
    {
      // Insertion-ordered view of the same entries that _entries holds by key.
      get { return _entriesList; }
    }

    // ================================================================================
    // this[]

    public override ThemeEntry this[string key]
    {
      get
      {
        ThemeEntry retVal;
        // Looks only at this theme's own entries, without consulting Parent, and returns null for
        // a missing key.
        _entries.TryGetValue(key, out retVal);
        return retVal;
      }
    }

    // ================================================================================
    // AddEntry

    public override void AddEntry(ThemeEntry entry)
    {
      // An entry belongs to at most one theme. A duplicate key also throws, from Dictionary.Add,
      // before anything else has been changed.
      if (entry.Theme3Base != null)
      {
        throw new ArgumentException("Entry is already part of a theme.", "entry");
      }

      _entries.Add(entry.Key, entry);
      _entriesList.Add(entry);
      // The descriptor set now has one more entry, so the cached collection is dropped.
      _properties = null;
      // Ownership is set before UpdateValues so that the entry can find its inherited default
      // through this theme's Parent chain.
      entry.Theme3Base = this;
      entry.UpdateValues();
      // In a non-override theme, a prefixed key such as "Chart.Color" gets or creates the Override
      // child named "Chart" and adds an empty entry with the same full key there; that placeholder
      // then inherits its value from this entry. Override themes skip this step, so overriders are
      // never nested.
      if (Type != ThemeType.Override && entry.OverrideThemeKey != null)
      {
        Theme3Base overrider;
        if (!_overriders.TryGetValue(entry.OverrideThemeKey, out overrider))
        {
          _overriders.Add(entry.OverrideThemeKey, overrider = new Theme2(ThemeType.Override, entry.OverrideThemeKey, this));
        }
        overrider.AddEntry(new ThemeEntry(entry.Key));
      }
      // Propagates the new entry's value to children and overriders and raises the matching
      // PropertyChanged events.
      OnEntryEffectiveValueChanged(entry);
    }

    // ================================================================================
    // Constructor

    public Theme2(ThemeType type, string name)
    {
      Type = type;
      Name = name;
    }

    // ================================================================================
    // Constructor

    public Theme2(ThemeType type, string name, Theme3Base parent)
      : this(type, name)
    {
      // AddChild sets Parent and wires this theme into the parent's Children and its update
      // notifications.
      parent.AddChild(this);
    }

    // ================================================================================
    // LoadFromDictionary

    public void LoadFromDictionary(Uri location)
    {
      ResourceDictionary dictionary = new ResourceDictionary { Source = location };
      LoadFromDictionary(dictionary);
      // Location is set only after loading succeeds, so a failed load leaves it unchanged.
      Location = location.ToString();
    }

    // ================================================================================
    // LoadFromDictionary

    public void LoadFromDictionary(ResourceDictionary dictionary)
    {
      // Freezing makes freezable resources such as brushes unmodifiable, so they can be shared by
      // every element that uses the theme.
      foreach (Freezable freezable in dictionary.EnumerateInDescendingPriority().Select(x => x.Value).OfType<Freezable>().Where(x => x.CanFreeze))
      {
        freezable.Freeze();
      }
      Dictionary<object, object> dictionaryEntries = new Dictionary<object, object>();
      foreach (DictionaryEntry dictionaryEntry in dictionary.EnumerateInDescendingPriority())
      {
        // Only string keys are kept, so resources keyed by a type or any other object are ignored.
        // For a key seen more than once, the first occurrence in enumeration order wins.
        if ((dictionaryEntry.Key is string) && (!dictionaryEntries.ContainsKey(dictionaryEntry.Key)))
        {
          dictionaryEntries.Add(dictionaryEntry.Key, dictionaryEntry.Value);
        }
      }
      // The load replaces the theme's content: local entries are cleared, and every overrider is
      // detached from Children and forgotten before the entries are added again.
      _entries.Clear();
      _entriesList.Clear();
      foreach (Theme3Base overrider in _overriders.Values)
      {
        RemoveChild(overrider);
      }
      _overriders.Clear();
      foreach (KeyValuePair<object, object> dictionaryEntry in dictionaryEntries)
      {
        // Re-adding through AddEntry recreates the overriders for prefixed keys and propagates
        // each value.
        AddEntry(new ThemeEntry(dictionaryEntry.Key.ToString(), dictionaryEntry.Value));
      }
    }

    // ================================================================================
    // LoadLocalValuesFromDictionary

    public void LoadLocalValuesFromDictionary(Uri location, bool setUnsetValueIfNotInDictionary)
    {
      ResourceDictionary dictionary = new ResourceDictionary { Source = location };
      LoadLocalValuesFromDictionary(dictionary, setUnsetValueIfNotInDictionary);
    }

    // ================================================================================
    // LoadLocalValuesFromDictionary

    public void LoadLocalValuesFromDictionary(ResourceDictionary dictionary, bool setUnsetValueIfNotInDictionary)
    {
      foreach (Freezable freezable in dictionary.EnumerateInDescendingPriority().Select(x => x.Value).OfType<Freezable>().Where(x => x.CanFreeze))
      {
        freezable.Freeze();
      }
      Dictionary<object, object> dictionaryEntries = new Dictionary<object, object>();
      foreach (DictionaryEntry dictionaryEntry in dictionary.EnumerateInDescendingPriority())
      {
        if ((dictionaryEntry.Key is string) && (!dictionaryEntries.ContainsKey(dictionaryEntry.Key)))
        {
          dictionaryEntries.Add(dictionaryEntry.Key, dictionaryEntry.Value);
        }
      }
      // Only existing entries are touched, and dictionary keys with no matching entry are ignored.
      // Entries missing from the dictionary are either reset to UnsetValue or left as they are,
      // depending on the flag. Each assignment goes through the Value setter and so updates
      // effective values down the tree.
      foreach (KeyValuePair<string, ThemeEntry> kvp in _entries)
      {
        object value;
        if (dictionaryEntries.TryGetValue(kvp.Key, out value))
        {
          kvp.Value.Value = value;
        }
        else if (setUnsetValueIfNotInDictionary)
        {
          kvp.Value.Value = ThemeEntry.UnsetValue;
        }
      }
    }

    // ================================================================================
    // LoadLocalValuesFromSerializedDictionary

    public override void LoadLocalValuesFromSerializedDictionary(string serializedDictionary, bool setUnsetValueIfNotInDictionary)
    {
      // A null or empty string counts as an empty dictionary: it resets all local values when the
      // flag is set, and otherwise does nothing.
      if (string.IsNullOrEmpty(serializedDictionary))
      {
        if (setUnsetValueIfNotInDictionary)
        {
          ResetLocalValues();
        }
      }
      else
      {
        // The XAML must have a ResourceDictionary at its root; any other root makes the cast
        // throw.
        ResourceDictionary dictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Parse(serializedDictionary);
        LoadLocalValuesFromDictionary(dictionary, setUnsetValueIfNotInDictionary);
      }
    }

    // ================================================================================
    // ResetLocalValues

    public void ResetLocalValues()
    {
      foreach (ThemeEntry entry in _entriesList)
      {
        // Once the local value is removed, each entry's effective value falls back to the value
        // inherited from the parent chain.
        entry.Value = ThemeEntry.UnsetValue;
      }
    }

    // ================================================================================
    // CreateDictionaryWithLocalValues

    public ResourceDictionary CreateDictionaryWithLocalValues()
    {
      ResourceDictionary retVal = new ResourceDictionary();
      // Only entries with a local value are written, so inherited values are not copied into the
      // dictionary.
      foreach (ThemeEntry entry in _entries.Values.Where(x => x.Value != ThemeEntry.UnsetValue))
      {
        retVal.Add(entry.Key, entry.Value);
      }
      return retVal;
    }

    // ================================================================================
    // CreateDictionaryWithLocalValuesFromEntries

    public static ResourceDictionary CreateDictionaryWithLocalValuesFromEntries(IEnumerable<ThemeEntry> entries)
    {
      ResourceDictionary retVal = new ResourceDictionary();
      // Static counterpart that works on any sequence of entries, using the same rule of skipping
      // entries without a local value.
      foreach (ThemeEntry entry in entries.Where(x => x.Value != ThemeEntry.UnsetValue))
      {
        retVal.Add(entry.Key, entry.Value);
      }
      return retVal;
    }

    // ================================================================================
    // GetSerializedDictionaryWithLocalValues

    public override string GetSerializedDictionaryWithLocalValues(bool returnNullIfDictionaryIsEmpty)
    {
      ResourceDictionary dictionary = CreateDictionaryWithLocalValues();
      // Returns null only when the caller asks for it and there are no local values; otherwise
      // even an empty dictionary is serialized as XAML.
      if (!returnNullIfDictionaryIsEmpty || dictionary.Count > 0)
      {
        return System.Windows.Markup.XamlWriter.Save(CreateDictionaryWithLocalValues());
      }
      return null;
    }

    // ================================================================================
    // LoadFromThemeFile
    public override void LoadFromThemeFile(string path, Dictionary<string, Theme3Base> knownThemes)
    {
      // Location is recorded before reading, so it stays set even if the file cannot be parsed.
      Location = path;

      ThemeFileData themeFileData;
      System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(ThemeFileData));
      // DTD processing is prohibited, so a theme file that contains a DTD fails to load.
      using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(path) { Normalization = true, DtdProcessing = System.Xml.DtdProcessing.Prohibit })
      {
        themeFileData = (ThemeFileData)deserializer.Deserialize(reader);
      }

      Theme3Base basedOn = null;
      if (themeFileData.BasedOn != null)
      {
        // BasedOn holds the base theme's Key, as written by SaveAsThemeFile. An unknown key, or a
        // missing BasedOn, leaves the theme without a Parent.
        knownThemes.TryGetValue(themeFileData.BasedOn, out basedOn);
      }
      // Parent is assigned directly rather than through AddChild, so this theme does not appear in
      // the base theme's Children. It must be set before LoadFromDictionary so that the entries
      // added there pick up inherited defaults.
      Parent = basedOn;
      ResourceDictionary dictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Parse(themeFileData.LocalValuesDictionary);
      LoadFromDictionary(dictionary);
    }

    // ================================================================================
    // SaveAsThemeFile

    public override void SaveAsThemeFile(string path)
    {
      // Stores the parent's Key, so LoadFromThemeFile can find the base theme again, plus all
      // local values. The false flag means an empty set still produces a XAML string.
      ThemeFileData themeFileData = new ThemeFileData
      {
        BasedOn = (Parent == null) ? null : Parent.Key,
        LocalValuesDictionary = GetSerializedDictionaryWithLocalValues(false),
      };

      // Creates the target directory when it does not exist yet.
      string directoryName = System.IO.Path.GetDirectoryName(path);
      if (!System.IO.Directory.Exists(directoryName))
      {
        System.IO.Directory.CreateDirectory(directoryName);
      }

      System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ThemeFileData));
      // XmlTextWriter creates or overwrites the file and writes it as UTF-8.
      using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(path, System.Text.Encoding.UTF8))
      {
        serializer.Serialize(writer, themeFileData);
      }
    }

    // ================================================================================
    // OnEntryEffectiveValueChanged

    protected internal override void OnEntryEffectiveValueChanged(ThemeEntry entry)
    {
      // Override themes expose properties under the unprefixed PropertyKey, so they only announce
      // that name; the entries beneath them do the recomputing.
      if (Type == ThemeType.Override)
      {
        OnPropertyChanged(entry.PropertyKey);
        return;
      }

      // A child with its own entry for this key recomputes that entry, which may cascade further
      // through its setter. A child without one reads the value through inheritance, so it and its
      // overriders only need the change notification.
      foreach (Theme3Base child in Children)
      {
        ThemeEntry entryInChild = child[entry.Key];
        if (entryInChild != null)
        {
          entryInChild.UpdateValues();
        }
        else
        {
          child.OnPropertyChanged(entry.PropertyKey);
          foreach (Theme3Base overrider in child._overriders.Values)
          {
            overrider.OnPropertyChanged(entry.PropertyKey);
          }
        }
      }

      // An unprefixed entry such as "Color" is a property of this theme and is inherited by its
      // overriders, so all of them raise the change. A prefixed entry such as "Chart.Color" is
      // instead pulled in by the placeholder with the same key in the "Chart" overrider, so only
      // that placeholder is recomputed.
      if (entry.Key == entry.PropertyKey)
      {
        OnPropertyChanged(entry.Key);
        foreach (Theme3Base overrider in _overriders.Values)
        {
          overrider.OnPropertyChanged(entry.Key);
        }
      }
      else
      {
        foreach (Theme3Base overrider in _overriders.Values)
        {
          ThemeEntry entryInOverrider = overrider[entry.Key];
          if (entryInOverrider != null)
          {
            entryInOverrider.UpdateValues();
          }
        }
      }
    }

    // ================================================================================
    // PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected internal override void OnPropertyChanged(string propertyName)
    {
      // The handler is copied to a local so that an unsubscribe between the null check and the
      // call cannot cause a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    // ================================================================================
    // GetAttributes

    public AttributeCollection GetAttributes()
    {
      return TypeDescriptor.GetAttributes(this);
    }

    // ================================================================================
    // GetClassName

    public string GetClassName()
    {
      return TypeDescriptor.GetClassName(this);
    }

    // ================================================================================
    // GetComponentName

    public string GetComponentName()
    {
      return TypeDescriptor.GetComponentName(this);
    }

    // ================================================================================
    // GetConverter

    public TypeConverter GetConverter()
    {
      return TypeDescriptor.GetConverter(this);
    }

    // ================================================================================
    // GetDefaultEvent

    public EventDescriptor GetDefaultEvent()
    {
      return TypeDescriptor.GetDefaultEvent(this);
    }

    // ================================================================================
    // GetDefaultProperty

    public PropertyDescriptor GetDefaultProperty()
    {
      return TypeDescriptor.GetDefaultProperty(this);
    }

    // ================================================================================
    // GetEditor

    public object GetEditor(Type editorBaseType)
    {
      return TypeDescriptor.GetEditor(this, editorBaseType);
    }

    // ================================================================================
    // GetEvents

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
      return TypeDescriptor.GetEvents(this, attributes);
    }

    // ================================================================================
    // GetEvents

    public EventDescriptorCollection GetEvents()
    {
      return TypeDescriptor.GetEvents(this);
    }

    // ================================================================================
    // GetProperties

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
      // Unlike the parameterless overload, this one goes to TypeDescriptor and does not use the
      // entry-based collection built below.
      return TypeDescriptor.GetProperties(this, attributes);
    }

    // ================================================================================
    // GetProperties

    public PropertyDescriptorCollection GetProperties()
    {
      // The collection is built lazily and cached until AddEntry, RemoveChild or
      // InvalidateProperties clears it.
      if (_properties == null)
      {
        // Starts from the local entries, then each ancestor adds only keys not seen yet, so the
        // nearest theme's entry wins; for example, a local "Color" hides the parent's "Color".
        Dictionary<string, ThemeEntry> effectiveEntries = new Dictionary<string, ThemeEntry>(_entries);

        // Descriptors are keyed by descriptor name, which is the PropertyKey. Only unprefixed
        // local entries are taken here, while ancestors contribute any name not yet present.
        _themeEntryPropertyDescriptorsByName = _entries.Values.Where(x => x.OverrideThemeKey == null).ToDictionary(x => x.Descriptor.Name, x => x.Descriptor);

        for (Theme3Base parent = Parent; (parent != null); parent = parent.Parent)
        {
          foreach (KeyValuePair<string, ThemeEntry> kvp in parent._entries)
          {
            if (!effectiveEntries.ContainsKey(kvp.Key))
            {
              effectiveEntries.Add(kvp.Key, kvp.Value);
            }
            if (!_themeEntryPropertyDescriptorsByName.ContainsKey(kvp.Value.Descriptor.Name))
            {
              _themeEntryPropertyDescriptorsByName.Add(kvp.Value.Descriptor.Name, kvp.Value.Descriptor);
            }
          }
        }

        // An Override theme shows unprefixed entries plus those whose prefix equals its own Name;
        // the "Chart" overrider includes "Chart.Color" but not "Legend.Color".
        if (Type == ThemeType.Override)
        {
          _properties = new PropertyDescriptorCollection(effectiveEntries.Values.Where(x => (x.OverrideThemeKey == null) || (x.OverrideThemeKey == Name)).Select(x => x.Descriptor).ToArray());
        }
        else
        {
          // A regular theme also lists every overrider name found up its ancestry. A name known
          // only to an ancestor gets a new, empty Override child here, so GetProperties changes
          // _overriders and Children as a side effect.
          Dictionary<string, Theme3Base> effectiveOverriders = new Dictionary<string, Theme3Base>(_overriders);

          for (Theme3Base parent = Parent; (parent != null); parent = parent.Parent)
          {
            foreach (KeyValuePair<string, Theme3Base> kvp in parent._overriders)
            {
              if (!effectiveOverriders.ContainsKey(kvp.Key))
              {
                Theme2 newOverrider = new Theme2(ThemeType.Override, kvp.Key, this);
                _overriders.Add(kvp.Key, newOverrider);
                effectiveOverriders.Add(kvp.Key, newOverrider);
              }
            }
          }

          // The final collection is the entry descriptors followed by one
          // OverrideThemePropertyDescriptor for each effective overrider name.
          _properties = new PropertyDescriptorCollection(_themeEntryPropertyDescriptorsByName.Values.Concat(effectiveOverriders.Values.Select(x => new OverrideThemePropertyDescriptor(x.Name))).ToArray());
        }
      }

      return _properties;
    }

    // ================================================================================
    // GetPropertyOwner

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
      // Every descriptor receives the theme itself as its component, which is what
      // ThemeEntryPropertyDescriptor.GetValue expects.
      return this;
    }

    // ================================================================================
    // ToString

    public override string ToString()
    {
      // Chains the keys up the parent line; for example, a Chart overrider under a User theme
      // gives "OverrideTheme:Chart<-UserTheme:a.xml".
      return ((Parent == null) ? Key : Key + "<-" + Parent);
    }
  }
}
