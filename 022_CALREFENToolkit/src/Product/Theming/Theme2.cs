/*
 * Themes form a tree: each theme holds keyed entries, inherits entries from its parent chain, and
 * keeps one override sub-theme per override key as a child. AddEntry attaches an entry and creates
 * an override child when the entry names an override key. It then pushes change notifications down
 * to children and overriders. Loading from a resource dictionary or a theme file clears entries
 * and overriders, then re-adds each pair through AddEntry. As an ICustomTypeDescriptor, the theme
 * exposes the entries merged across its parent chain as properties, plus one descriptor per
 * overrider. These are cached in _properties until InvalidateProperties clears them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Theming
{
	/// <summary>
	/// Read-only descriptor that exposes an override theme as a property value. GetValue walks from
	/// the component up the Parent chain and returns the first overrider registered under this
	/// descriptor's name, or null if none is found. Setting and resetting have no effect.
	/// </summary>
	public class OverrideThemePropertyDescriptor : PropertyDescriptor
	{
		public OverrideThemePropertyDescriptor(string name) : base(name, new Attribute[0])
		{
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
		}

		public override object GetValue(object component)
		{
			var theme3Base = component as Theme3Base;
			while (theme3Base != null)
			{
				var overrider = theme3Base.GetOverrider(Name);
				if (overrider != null)
					return overrider;
				theme3Base = theme3Base.Parent;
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

		public override Type ComponentType => typeof(Theme3Base);
		public override bool IsReadOnly => true;
		public override Type PropertyType => typeof(Theme3Base);
		public override bool SupportsChangeEvents => true;
	}

	public class Theme2 : Theme3Base, INotifyPropertyChanged, ICustomTypeDescriptor
	{
		public sealed override ThemeType Type { get; protected internal set; }
		public sealed override string Name { get; set; }
		public sealed override Theme3Base Parent { get; protected internal set; }

		public string Location { get; private set; }

		/// <summary>
		/// For example, a User theme whose Location is "a.xml" gets the key "UserTheme:a.xml".
		/// Other types use Name in place of Location.
		/// </summary>
		public sealed override string Key => string.Format("{0}Theme:{1}", Type, Type == ThemeType.User ? Location : Name);

		/// <summary>
		/// Takes everything after the first colon, so "UserTheme:C:\x" yields "C:\x". A key without
		/// a colon is returned whole, because IndexOf gives -1 and Substring(0) is the full string.
		/// </summary>
		public static string GetNameOrLocationFromKey(string key) => key.Substring(key.IndexOf(':') + 1);

		/// <summary>
		/// Children are held weakly, and those already collected are skipped here rather than
		/// returned as null.
		/// </summary>
		public override IEnumerable<Theme3Base> Children => from x in _children select (Theme3Base) x.Target into x where x != null select x;

		public bool IsEmpty => _entries.Count == 0;

		public sealed override void AddChild(Theme3Base child)
		{
			// Dead weak references are pruned before adding. The index-- keeps the loop from
			// skipping the element that slides into the removed slot.
			for (var index = 0; index < _children.Count; index++)
				if (!_children[index].IsAlive)
					_children.RemoveAt(index--);
			_children.Add(new WeakReference(child));
			child.Parent = this;
			// Once the child is parented, its cached descriptors and every entry in it and its
			// overriders are recomputed against the new parent chain. An empty property name then
			// signals that all properties may have changed.
			child.InvalidateProperties();
			foreach (var entry in child._entries.Values)
				entry.UpdateValues();
			foreach (var theme3Base in child._overriders.Values)
				foreach (var entry in theme3Base._entries.Values)
					entry.UpdateValues();
			child.OnPropertyChanged("");
			foreach (var theme3Base in child._overriders.Values)
				theme3Base.OnPropertyChanged("");
		}

		public override void RemoveChild(Theme3Base child)
		{
			child.Parent = null;
			// Only the child's own cache is cleared here, and only the first weak reference
			// pointing at it is removed.
			child._properties = null;
			for (var index = 0; index < _children.Count; index++)
			{
				if (ReferenceEquals(_children[index].Target, child))
				{
					_children.RemoveAt(index);
					break;
				}
			}
		}

		/// <summary>
		/// Clears the cache recursively over live children and overriders, because their merged
		/// property sets include this theme's entries.
		/// </summary>
		protected internal override void InvalidateProperties()
		{
			_properties = null;
			_themeEntryPropertyDescriptorsByName = null;
			foreach (var themeBase in Children)
				themeBase.InvalidateProperties();
			foreach (var themeBase in _overriders.Values)
				themeBase.InvalidateProperties();
		}

		public override Theme3Base GetOverrider(string name)
		{
			Theme3Base theme3Base;
			// Returns null when no overrider with that name exists.
			_overriders.TryGetValue(name, out theme3Base);
			return theme3Base;
		}

		public override IEnumerable<ThemeEntry> Entries => _entriesList;

		public override ThemeEntry this[string key]
		{
			get
			{
				ThemeEntry themeEntry;
				_entries.TryGetValue(key, out themeEntry);
				return themeEntry;
			}
		}

		public override void AddEntry(ThemeEntry entry)
		{
			if (entry.Theme3Base != null)
				throw new ArgumentException("Entry is already part of a theme.", nameof(entry));
			// A duplicate key makes Dictionary.Add throw before the list or the entry's owner are
			// changed.
			_entries.Add(entry.Key, entry);
			_entriesList.Add(entry);
			_properties = null;
			entry.Theme3Base = this;
			entry.UpdateValues();
			// In a non-override theme, an entry with an override key gets its overrider created on
			// demand; the constructor registers it as a child. A bare entry with the same key is
			// then added to that overrider. Override themes never create nested overriders.
			if (Type != ThemeType.Override && entry.OverrideThemeKey != null)
			{
				Theme3Base themeBase;
				if (!_overriders.TryGetValue(entry.OverrideThemeKey, out themeBase))
				{
					var overriders = _overriders;
					var overrideThemeKey = entry.OverrideThemeKey;
					var theme2 = new Theme2(ThemeType.Override, entry.OverrideThemeKey, this);
					themeBase = theme2;
					overriders.Add(overrideThemeKey, theme2);
				}
				themeBase.AddEntry(new ThemeEntry(entry.Key));
			}
			// Raised only after the entry is attached and its values computed, so children and
			// overriders see the new value.
			OnEntryEffectiveValueChanged(entry);
		}

		public Theme2(ThemeType type, string name)
		{
			Type = type;
			Name = name;
		}

		public Theme2(ThemeType type, string name, Theme3Base parent)
			: this(type, name)
		{
			// Registering with the parent also invalidates caches and refreshes entry values
			// against the parent chain.
			parent.AddChild(this);
		}

		public void LoadFromDictionary(Uri location)
		{
			var dictionary = Framework.Singleton<ITheme2Persistor>().LoadResourceDictionary(location);
			// The dictionary, the entry list and the overriders are all cleared before reloading.
			_entries.Clear();
			_entriesList.Clear();
			foreach (var overrider in _overriders.Values)
				RemoveChild(overrider);
			_overriders.Clear();
			// Re-adding through AddEntry rebuilds overriders for entries that carry override keys.
			// Location is assigned only after every entry was added.
			foreach (var keyValuePair in dictionary)
				AddEntry(new ThemeEntry(keyValuePair.Key.ToString(), keyValuePair.Value));
			Location = location.ToString();
		}

		public override void LoadLocalValuesFromSerializedDictionary(string serializedDictionary, bool setUnsetValueIfNotInDictionary)
		{
			// Null or empty input does nothing, unless the flag is set, in which case every local
			// value is unset.
			if (string.IsNullOrEmpty(serializedDictionary))
			{
				if (!setUnsetValueIfNotInDictionary)
					return;
				ResetLocalValues();
			}
			else
			{
				var dictionary = Framework.Singleton<ITheme2Persistor>().LoadResourceDictionary(serializedDictionary);
				// Only keys already in this theme are touched, and extra keys in the dictionary
				// are ignored. Entries missing from the dictionary keep their value unless the
				// flag asks to unset them.
				foreach (var entry in _entries)
				{
					object objA;
					if (dictionary.TryGetValue(entry.Key, out objA))
						entry.Value.Value = objA;
					else if (setUnsetValueIfNotInDictionary)
						entry.Value.Value = ThemeEntry.UnsetValue;
				}
			}
		}

		public void ResetLocalValues()
		{
			foreach (var entry in _entriesList)
				entry.Value = ThemeEntry.UnsetValue;
		}

		public override string GetSerializedDictionaryWithLocalValues(bool returnNullIfDictionaryIsEmpty) => Framework.Singleton<ITheme2Persistor>().SerializeEntries(_entries, returnNullIfDictionaryIsEmpty);

		public override void LoadFromThemeFile(string path, Dictionary<string, Theme3Base> knownThemes)
		{
			Location = path;
			var serializer = new XmlSerializer(typeof(ThemeFileData));
			ThemeFileData themeFileData;
			// With XmlResolver set to null the reader resolves no external references while
			// reading the file.
			using (var xmlTextReader = new XmlTextReader(path)
			{
				Normalization = true,
				XmlResolver = null
			})
				themeFileData = (ThemeFileData) serializer.Deserialize(xmlTextReader);
			Theme3Base themeBase = null;
			// When BasedOn is not among the known themes the parent becomes null. A missing
			// BasedOn also leaves the parent null.
			if (themeFileData.BasedOn != null)
				knownThemes.TryGetValue(themeFileData.BasedOn, out themeBase);
			// Assigned directly rather than through AddChild, so this theme is not added to the
			// parent's child list.
			Parent = themeBase;
			var dictionary = Framework.Singleton<ITheme2Persistor>().LoadResourceDictionary(themeFileData.LocalValuesDictionary);
			_entries.Clear();
			_entriesList.Clear();
			foreach (var overrider in _overriders.Values)
				RemoveChild(overrider);
			_overriders.Clear();
			foreach (var keyValuePair in dictionary)
				AddEntry(new ThemeEntry(keyValuePair.Key.ToString(), keyValuePair.Value));
		}

		public override void SaveAsThemeFile(string path)
		{
			// BasedOn stores the parent's key, which LoadFromThemeFile looks up in knownThemes.
			// Passing false keeps an empty dictionary serialized instead of null.
			var themeFileData = new ThemeFileData
			{
				BasedOn = Parent?.Key,
				LocalValuesDictionary = GetSerializedDictionaryWithLocalValues(false)
			};
			var directoryName = System.IO.Path.GetDirectoryName(path);
			// GetDirectoryName can return null, for example for a root path; that case throws
			// InvalidOperationException.
			if (!System.IO.Directory.Exists(directoryName))
				System.IO.Directory.CreateDirectory(directoryName ?? throw new InvalidOperationException());
			var serializer = new XmlSerializer(typeof(ThemeFileData));
			using (var xmlTextWriter = new XmlTextWriter(path, Encoding.UTF8))
				serializer.Serialize(xmlTextWriter, themeFileData);
		}

		protected internal override void OnEntryEffectiveValueChanged(ThemeEntry entry)
		{
			// Override themes only raise a change for the entry's property key.
			if (Type == ThemeType.Override)
			{
				OnPropertyChanged(entry.PropertyKey);
			}
			else
			{
				foreach (var themeBase in Children)
				{
					// A child with its own entry of this key recomputes it. A child without one
					// inherits the value, so it and its overriders raise the change instead.
					var themeEntry = themeBase[entry.Key];
					if (themeEntry != null)
					{
						themeEntry.UpdateValues();
					}
					else
					{
						themeBase.OnPropertyChanged(entry.PropertyKey);
						foreach (var theme3Base in themeBase._overriders.Values)
							theme3Base.OnPropertyChanged(entry.PropertyKey);
					}
				}
				// When the key and property key match, the change is raised here and on every
				// overrider. Otherwise the overriders' matching entries are refreshed, and they
				// raise their own changes.
				if (entry.Key == entry.PropertyKey)
				{
					OnPropertyChanged(entry.Key);
					foreach (var theme3Base in _overriders.Values)
						theme3Base.OnPropertyChanged(entry.Key);
				}
				else
				{
					foreach (var overrider in _overriders.Values)
						overrider[entry.Key]?.UpdateValues();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected internal override void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this);

		public string GetClassName() => TypeDescriptor.GetClassName(this);

		public string GetComponentName() => TypeDescriptor.GetComponentName(this);

		public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this);

		public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this);

		public PropertyDescriptor GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this);

		public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType);

		public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes);

		public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this);

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => TypeDescriptor.GetProperties(this, attributes);

		public PropertyDescriptorCollection GetProperties()
		{
			// Built once and cached until invalidated. Ancestors are walked nearest first, and
			// keys already present are skipped, so the closest definition of a key wins.
			if (_properties == null)
			{
				var dictionary = new Dictionary<string, ThemeEntry>(_entries);
				// Own descriptors exclude override-specific entries, but ancestor descriptors are
				// added whatever their override key.
				_themeEntryPropertyDescriptorsByName = _entries.Values.Where(x => x.OverrideThemeKey == null).ToDictionary(x => x.Descriptor.Name, x => x.Descriptor);
				for (var parent = Parent; parent != null; parent = parent.Parent)
				{
					foreach (var keyValuePair in parent._entries)
					{
						if (!dictionary.ContainsKey(keyValuePair.Key))
							dictionary.Add(keyValuePair.Key, keyValuePair.Value);
						if (!_themeEntryPropertyDescriptorsByName.ContainsKey(keyValuePair.Value.Descriptor.Name))
							_themeEntryPropertyDescriptorsByName.Add(keyValuePair.Value.Descriptor.Name, keyValuePair.Value.Descriptor);
					}
				}
				if (Type == ThemeType.Override)
				{
					// An override theme exposes merged entries that are either general or belong
					// to this overrider's name.
					_properties = new PropertyDescriptorCollection(dictionary.Values.Where(x => x.OverrideThemeKey == null || x.OverrideThemeKey == Name).Select(x => x.Descriptor).ToArray());
				}
				else
				{
					// An override key that an ancestor has but this theme lacks gets a local
					// override child created here. This adds to _overriders during the first
					// GetProperties call, so every inherited override group appears as a property.
					var allOverriders = new Dictionary<string, Theme3Base>(_overriders);
					for (var parent = Parent; parent != null; parent = parent.Parent)
					{
						foreach (var keyValuePair in parent._overriders)
						{
							if (!allOverriders.ContainsKey(keyValuePair.Key))
							{
								var theme2 = new Theme2(ThemeType.Override, keyValuePair.Key, this);
								_overriders.Add(keyValuePair.Key, theme2);
								allOverriders.Add(keyValuePair.Key, theme2);
							}
						}
					}
					_properties = new PropertyDescriptorCollection(_themeEntryPropertyDescriptorsByName.Values.Concat(allOverriders.Values.Select(x => new OverrideThemePropertyDescriptor(x.Name))).ToArray());
				}
			}
			return _properties;
		}

		public object GetPropertyOwner(PropertyDescriptor pd) => this;

		public override string ToString()
		{
			// Recursively appends ancestors, giving this key followed by "<-" and the parent's
			// string form, down to the root.
			if (Parent == null)
				return Key;
			return Key + "<-" + Parent;
		}
	}
}
