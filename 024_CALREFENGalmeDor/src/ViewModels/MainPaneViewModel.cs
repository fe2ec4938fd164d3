/*
 * Serves as the base for the main window's panes. Each pane keeps a reference to the MainViewModel
 * and a display name and color. It also has a modified flag and an optional overlay view model.
 * Selection lives on Main, and empty virtual hooks let subclasses react to root, equipment, load
 * and cleanup events.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public abstract class MainPaneViewModel : ViewModelBase
    {
        private string _name;
        private Color _color = Colors.Black;
        private bool _isModified;
        private ViewModelBase _overlay;

        public MainViewModel Main { get; private set; }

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

        public Color Color
        {
            get { return _color; }
            set
            {
                if (value == _color)
                    return;
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsSelected
        {
            // Nothing stores the selection here, so whoever changes Main.SelectedPane has to call
            // NotifyIsSelectedChanged for bindings to refresh.
            get { return Main.SelectedPane == this; }
        }

        internal void NotifyIsSelectedChanged()
        {
            OnPropertyChanged("IsSelected");
        }

        public ICommand SelectCommand { get; private set; }

        private void Select(object parameter)
        {
            Main.SelectedPane = this;
        }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (value == _isModified)
                    return;
                _isModified = value;
                OnPropertyChanged("IsModified");

                // Setting true also marks Main as modified, but setting false leaves Main
                // unchanged. OnIsModifiedChanged runs only when the value really changes.
                if (IsModified)
                    Main.IsModified = true;

                OnIsModifiedChanged();
            }
        }

        protected virtual void OnIsModifiedChanged()
        {
        }

        public ViewModelBase Overlay
        {
            get { return _overlay; }
            set
            {
                if (value == _overlay)
                    return;
                _overlay = value;
                OnPropertyChanged("Overlay");
            }
        }

        protected MainPaneViewModel(MainViewModel main)
        {
            if (main == null)
                throw new ArgumentNullException("main");
            Main = main;
            // The name defaults to the runtime type name of the concrete subclass until it is set.
            _name = GetType().Name;
            SelectCommand = new RelayCommand(Select);
        }

        internal virtual void OnRootChanged(Base.ObservableComposable oldRoot, Base.ObservableComposable newRoot)
        {
        }

        internal virtual void OnEquipmentChanged(Base.ObservableEquipment oldEquipment, Base.ObservableEquipment newEquipment)
        {
        }

        internal virtual void OnLoaded()
        {
        }

        internal virtual void OnCleanup()
        {
        }
    }
}
