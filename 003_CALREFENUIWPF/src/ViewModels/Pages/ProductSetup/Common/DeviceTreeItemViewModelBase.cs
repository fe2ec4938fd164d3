/*
 * Shared base for device-tree nodes. It holds the bindable header, icon, running, paused,
 * initialized and details state, and declares the Id used for path lookups. It also declares the
 * Update hook that DeviceTreeViewModel calls on every node on each refresh. Each setter raises
 * PropertyChanged only when the value actually changes.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public abstract class DeviceTreeItemViewModelBase : TreeItemWithModelCheckResultViewModelBase<DeviceTreeViewModel, DeviceTreeItemViewModelBase>
    {
        private LazyLocalizationString _header;
        private string _iconKey;
        private bool _isRunning;
        private bool _isPaused;
        private ViewModelBase _details;
        /// <summary>
        /// Starts as true, so a node counts as initialized until a subclass sets it otherwise.
        /// </summary>
        private bool _isInitialized = true;

        public abstract string Id { get; }

        /// <summary>
        /// Receives the latest equipment snapshot. The chamber and unit nodes find their own model
        /// in it by name and copy its status across; the All node does nothing.
        /// </summary>
        protected internal abstract void Update(IControlProvider controlProvider, Func<string, bool> isProcessControllerPaused, SystemEquipmentParameter equipmentParameter);

        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string IconKey
        {
            get { return _iconKey; }
            set
            {
                if (value == _iconKey) return;
                _iconKey = value;
                OnPropertyChanged(nameof(IconKey));
            }
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            // Only subclasses may set this, and they set it from their model's state.
            protected set
            {
                if (value == _isInitialized) return;
                _isInitialized = value;
                OnPropertyChanged(nameof(IsInitialized));
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (value == _isRunning) return;
                _isRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (value == _isPaused) return;
                _isPaused = value;
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        public ViewModelBase Details
        {
            get { return _details; }
            set
            {
                // The details view model is compared by reference, so assigning the same instance
                // again raises no notification.
                if (value == _details) return;
                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }
    }
}
