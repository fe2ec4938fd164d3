/*
 * Wraps one XAML resource dictionary file as a theme. Load reads the file, freezes its freezable
 * values and merges it into the application resources. Unload removes it, and Reload swaps in a
 * fresh copy. The indexer returns null while the theme is unloaded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CALREFEN.Common.Extensions;
using CALREFEN.Platform.Windows.Application;

namespace CALREFEN.UI.WPF.Theming
{
    public class Theme : INotifyPropertyChanged
    {
        #region Properties

        public string Name { get; private set; }
        public Uri Location { get; private set; }
        public bool IsEditable { get; private set; }
        public ResourceDictionary Dictionary { get; private set; }
        [IndexerName("Values")]
        public object? this[object key] => Dictionary?[key];

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public void NotifyValuesChanged()
        {
            // WPF bindings treat a change named Item[] as a change to every indexer value, so this
            // one notification refreshes all theme lookups.
            OnPropertyChanged("Item[]");
        }

        public void Load()
        {
            Dictionary = new ResourceDictionary { Source = Location };
            // Freezing makes values read-only and shareable; values whose CanFreeze is false are
            // left as they are.
            var freezables = Dictionary.EnumerateInDescendingPriority().Select(x => x.Value).OfType<Freezable>().Where(x => x.CanFreeze);
            foreach (var freezable in freezables) freezable.Freeze();
            NotifyValuesChanged();
            Application.Current.Resources.MergedDictionaries.Add(Dictionary);
        }

        public void Unload()
        {
            Application.Current.Resources.MergedDictionaries.Remove(Dictionary);
            Dictionary = null;
        }

        public void Reload()
        {
            var oldDictionary = Dictionary;
            Load();
            // The old dictionary is removed only after the new one is merged, so the application
            // resources never lack the theme's keys during a reload.
            Application.Current.Resources.MergedDictionaries.Remove(oldDictionary);
        }

        public Theme(Uri location, bool isEditable = false)
        {
            Name = location.Segments.Last().Replace(".xaml", "");
            Location = location;
            IsEditable = isEditable;
        }

        #region Auxiliary functions

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
