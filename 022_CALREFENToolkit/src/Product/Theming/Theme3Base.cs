/*
 * Abstract base of the theme tree. It declares the members for entries, hierarchy, persistence and
 * notification, plus storage fields that implementations also read and write on other instances,
 * such as parents, children and overriders. AddEntries adds in sequence, so a failing entry stops
 * the rest while the earlier ones remain added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product.Theming
{
	public abstract class Theme3Base
	{
		public abstract ThemeType Type { get; protected internal set; }

		public abstract string Name { get; set; }

		public abstract Theme3Base Parent { get; protected internal set; }

		public abstract IEnumerable<Theme3Base> Children { get; }

		public abstract string Key { get; }

		public abstract void AddEntry(ThemeEntry entry);

		public abstract IEnumerable<ThemeEntry> Entries { get; }

		public abstract ThemeEntry this[string key] { get; }

		public abstract Theme3Base GetOverrider(string name);

		public void AddEntries(IEnumerable<ThemeEntry> entries)
		{
			foreach (var entry in entries)
				AddEntry(entry);
		}

		public abstract string GetSerializedDictionaryWithLocalValues(bool returnNullIfDictionaryIsEmpty);

		public abstract void LoadFromThemeFile(string path, Dictionary<string, Theme3Base> knownThemes);

		public abstract void LoadLocalValuesFromSerializedDictionary(string serializedDictionary, bool setUnsetValueIfNotInDictionary);

		public abstract void SaveAsThemeFile(string path);

		public abstract void AddChild(Theme3Base child);

		public abstract void RemoveChild(Theme3Base child);

		protected internal abstract void InvalidateProperties();

		protected internal abstract void OnPropertyChanged(string propertyName);

		protected internal abstract void OnEntryEffectiveValueChanged(ThemeEntry entry);

		/// <summary>
		/// Weak references do not keep children from being garbage-collected.
		/// </summary>
		protected internal readonly List<WeakReference> _children = new List<WeakReference>();
		/// <summary>
		/// Keyed lookup of entries. _entriesList holds the same entries in insertion order, and
		/// both must be changed together.
		/// </summary>
		protected internal readonly Dictionary<string, ThemeEntry> _entries = new Dictionary<string, ThemeEntry>();
		protected internal readonly List<ThemeEntry> _entriesList = new List<ThemeEntry>();
		/// <summary>
		/// Null means the descriptors are rebuilt on the next GetProperties call.
		/// </summary>
		protected internal PropertyDescriptorCollection _properties;
		internal Dictionary<string, PropertyDescriptor> _themeEntryPropertyDescriptorsByName;
		/// <summary>
		/// Override sub-themes keyed by override key, each also registered as a child.
		/// </summary>
		protected internal readonly Dictionary<string, Theme3Base> _overriders = new Dictionary<string, Theme3Base>();
	}
}
