using CALREFEN.Babel;
using CALREFEN.UI.Base;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.ViewModel.Controls;

namespace Tool.TestCenter.ViewModel.FieldService.Lists
{
    /// <summary>
    ///     Class represents a TestSpecProfile entry that can be shown inside a List
    /// </summary>
    public class TestSpecProfileListItemViewModel : ListItemViewModelBase<TestSpecProfileListViewModel, TestSpecProfileListItemViewModel>
    {
        #region Fields

        /// <summary>
        /// Backing fields raise change notification only when a value really changes.
        /// </summary>
        private string _testBlockIdFull;

        private string _name;

        private string _description;

        private string _descriptionLocalized;

        private bool _isProfiledDevice;

        private bool _showIsCheckedIcon;
        private bool _showMeasurementIcon;

        #endregion Fields

        #region Properties

        /// <summary>
        ///     Gets or sets the TestBlockIdFull
        /// </summary>
        public string TestBlockIdFull
        {
            get => this._testBlockIdFull;

            set
            {
                if (this._testBlockIdFull == value)
                {
                    return;
                }

                this._testBlockIdFull = value;
                this.OnPropertyChanged(nameof(this.TestBlockIdFull));
            }
        }

        /// <summary>
        ///     Gets or sets the Name
        /// </summary>
        public string Name
        {
            get => this._name;

            set
            {
                if (this._name == value)
                {
                    return;
                }

                this._name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        ///     Gets or sets the Description
        /// </summary>
        public string Description
        {
            get => this._description;

            set
            {
                if (this._description == value)
                {
                    return;
                }

                this._description = value;
                this.OnPropertyChanged(nameof(this.Description));

                // Keeps DescriptionLocalized in step with Description. Any value set directly is
                // replaced on the next Description change.
                this.DescriptionLocalized = this.Description;
            }
        }

        /// <summary>
        ///     Gets or sets the DescriptionLocalized
        /// </summary>
        public string DescriptionLocalized
        {
            // For a profiled device the stored text is treated as a localization key and
            // translated on each read. Otherwise it is shown as it is.
            get
            {
                // A change to IsProfiledDevice does not raise notification for
                // DescriptionLocalized. Bound views keep the old text until the description
                // changes.
                if (this.IsProfiledDevice)
                {
                    return this._descriptionLocalized.Localize();
                }
                else
                {
                    return this._descriptionLocalized;
                }
            }

            set
            {
                if (this._descriptionLocalized == value)
                {
                    return;
                }

                this._descriptionLocalized = value;
                this.OnPropertyChanged(nameof(this.DescriptionLocalized));
            }
        }

        /// <summary>
        ///     Gets or sets the TestSpec
        /// </summary>
        public TestSpecProfile TestSpecProfile
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets if this item is pointing to a profiled test device
        /// </summary>
        public bool IsProfiledDevice
        {
            get => this._isProfiledDevice;
            set
            {
                if (this._isProfiledDevice == value)
                {
                    return;
                }

                this._isProfiledDevice = value;
                this.OnPropertyChanged(nameof(this.IsProfiledDevice));
            }
        }

        /// <summary>
        /// Gets or sets whether the green checkmark icon is visible
        /// </summary>
        public bool ShowIsCheckedIcon
        {
            get => _showIsCheckedIcon;
            set
            {
                if (this._showIsCheckedIcon == value)
                {
                    return;
                }

                _showIsCheckedIcon = value;
                this.OnPropertyChanged(nameof(ShowIsCheckedIcon));
            }
        }

        /// <summary>
        /// Gets or sets whether the measurement icon is visible
        /// </summary>
        public bool ShowMeasurementIcon
        {
            get => _showMeasurementIcon;
            set
            {
                if (_showMeasurementIcon == value)
                {
                    return;
                }

                _showMeasurementIcon = value;
                OnPropertyChanged(nameof(ShowMeasurementIcon));
            }
        }
        #endregion Properties
    }
}
