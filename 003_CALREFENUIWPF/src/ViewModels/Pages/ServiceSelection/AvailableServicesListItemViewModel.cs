/*
 * Shows one service description as a list item: Update copies the model's name, computer name and
 * description into change-notifying text properties, and five status flags drive a localized
 * footer line. Each flag setter, only when its value really changes, raises its own notification
 * and then recomputes Footer through UpdateFooter, so the footer matches the latest combination
 * whatever order the flags are set in. The owning list calls Update before setting the flags, and
 * Localize reads Model, so it needs Update to have run first.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Interfaces;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceSelection
{
    public class AvailableServicesListItemViewModel : SelectorListItemViewModelBase<AvailableServicesListViewModel, AvailableServicesListItemViewModel>, ILocalizableViewModel
    {
        public IServiceDescription Model { get; private set; }

        private string _header;
        public string Header
        {
            get { return _header; }
            private set
            {
                // Plain string equality, so assigning the same text raises no PropertyChanged; the
                // same guard is used by every setter here.
                if (value == _header)
                    return;

                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        private string _subHeader;
        public string SubHeader
        {
            get { return _subHeader; }
            private set
            {
                if (value == _subHeader)
                    return;

                _subHeader = value;
                OnPropertyChanged(nameof(SubHeader));
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            private set
            {
                if (value == _description)
                    return;

                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Starts as the same empty text UpdateFooter produces when no flag is set, because the
        /// footer is only computed once a flag changes.
        /// </summary>
        private string _footer = string.Empty;
        public string Footer
        {
            get { return _footer; }
            private set
            {
                if (value == _footer)
                    return;

                _footer = value;
                OnPropertyChanged(nameof(Footer));
            }
        }

        /// <summary>
        /// Conditions are tried in order and the first true one wins, so combinations with
        /// IsDefault come first; IsMissing only shows up together with IsDefault. Example:
        /// IsDefault and IsMissing true, IsConnected false gives the localized "Default" followed
        /// by the localized "Missing" in parentheses, while IsDefault plus IsConnected gives
        /// "Connected / Default" and hides any missing state.
        /// </summary>
        private void UpdateFooter()
        {
            if (IsDefault && IsConnected)
                Footer = "Connected".Localize() + " / " + "Default".Localize();
            else if (IsDefault && IsMissing)
                Footer = "Default".Localize() + " (" + "Missing".Localize() + ")";
            else if (IsDefault && IncompatibleServiceVersion)
                Footer = "Default".Localize() + " (" + "ServiceSelection_ItemFooter_IncompatibleServiceVersion".Localize() + ")";
            else if (IsDefault && IsInUse)
                Footer = "Default".Localize() + " (" + "ServiceSelection_ItemFooter_InUse".Localize() + ")";
            else if (IsDefault)
                Footer = "Default".Localize();
            else if (IsConnected)
                Footer = "Connected".Localize();
            else if (IncompatibleServiceVersion)
                Footer = "ServiceSelection_ItemFooter_IncompatibleServiceVersion".Localize();
            else if (IsInUse)
                Footer = "ServiceSelection_ItemFooter_InUse".Localize();
            else Footer = string.Empty;
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value == _isConnected)
                    return;

                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));

                // Recomputed after the notification so the footer reflects the new flag value; the
                // other four flag setters follow the same pattern.
                UpdateFooter();
            }
        }

        private bool _isDefault;
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                if (value == _isDefault)
                    return;

                _isDefault = value;
                OnPropertyChanged(nameof(IsDefault));

                UpdateFooter();
            }
        }

        private bool _isMissing;
        public bool IsMissing
        {
            get { return _isMissing; }
            set
            {
                if (value == _isMissing)
                    return;

                _isMissing = value;
                OnPropertyChanged(nameof(IsMissing));

                UpdateFooter();
            }
        }

        private bool _isInUse;
        public bool IsInUse
        {
            get { return _isInUse; }
            set
            {
                if (value == _isInUse)
                    return;

                _isInUse = value;
                OnPropertyChanged(nameof(IsInUse));

                UpdateFooter();
            }
        }

        private bool _incompatibleServiceVersion;
        public bool IncompatibleServiceVersion
        {
            get { return _incompatibleServiceVersion; }
            set
            {
                if (value == _incompatibleServiceVersion)
                    return;

                _incompatibleServiceVersion = value;
                OnPropertyChanged(nameof(IncompatibleServiceVersion));

                UpdateFooter();
            }
        }

        /// <summary>
        /// Sets text only; the status flags are set separately by the caller after this, and a null
        /// ComputerName becomes an empty SubHeader.
        /// </summary>
        public void Update(IServiceDescription model)
        {
            Model = model;

            Header = model.Name;
            SubHeader = model.ComputerName ?? "";
            Description = model.Description;
        }

        public void Localize()
        {
            // Only SubHeader is reassigned here; Footer text is rebuilt only when a flag changes.
            SubHeader = Model.ComputerName ?? "";
        }
    }
}
