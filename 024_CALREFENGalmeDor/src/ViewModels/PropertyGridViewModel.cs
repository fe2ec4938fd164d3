using System;
using System.ComponentModel;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.ComponentModel;
using CALREFEN.UI.Base;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Presenters;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.GalmeDor.ViewModels
{
    /// <summary>
    /// A generic <see cref="ViewModelBase"/> that encapsulates a <see cref="PropertyGrid">PropertyGrid</see>.
    /// </summary>
    public class PropertyGridViewModel : ViewModelBase, IWeakEventListener
    {
        /// <summary>
        /// The bound <see cref="ObservableComposablePropertyProvider"/> to use as the data source for the bound <see cref="PropertyGrid"/>.
        /// </summary>
        public ObservableComposablePropertyProvider Provider
        {
            get
            {
                return _provider;
            }
            set
            {
                if (value == _provider)
                    return;

                if (_provider != null)
                {
                    // A string.Empty property name subscribes to every property change of the
                    // provider.
                    PropertyChangedEventManager.RemoveListener(_provider, this, string.Empty);
                }

                _provider = value;
                OnPropertyChanged(nameof(Provider));

                if (_provider != null)
                {
                    PropertyChangedEventManager.AddListener(_provider, this, string.Empty);
                }

                // A new provider always starts out unmodified, including when it is set to null.
                IsModified = false;
            }
        }
        private ObservableComposablePropertyProvider _provider;

        private bool _isEditable = true;
        /// <summary>
        /// Indicates whether the <see cref="PropertyGrid">PropertyGrid</see> is in edit mode.
        /// If false, all property editors are forced read-only regardless of their own IsEditable setting.
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (value == _isEditable)
                    return;

                _isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        /// <summary>
        /// Indicates that the view model or its <see cref="Provider">property provider</see> has been modified.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (value == _isModified)
                    return;

                _isModified = value;
                OnPropertyChanged(nameof(IsModified));
            }
        }
        private bool _isModified;

        /// <summary>
        /// Any property change from the current provider counts as a user edit, except a change to
        /// Properties. Returning true tells the weak event manager that the event was handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (sender == Provider && ((PropertyChangedEventArgs)e).PropertyName != nameof(Provider.Properties))
            {
                IsModified = true;
            }
            return true;
        }
    }
}
