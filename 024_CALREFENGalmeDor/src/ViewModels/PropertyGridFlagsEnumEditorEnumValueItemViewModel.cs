/*
 * One checkbox entry of a flags-enum editor. It wraps a single enum value with a lazily localized
 * header and a checked and enabled state. Each actual change of IsChecked is reported to the
 * owning editor view model.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Configurations;
using CALREFEN.Common.Data;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Driver;
using Telerik.Windows.Controls.PropertyGrid;
using CALREFEN.UI.Base;
using CALREFEN.GalmeDor.Base;
using Type = System.Type;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class PropertyGridFlagsEnumEditorEnumValueItemViewModel : ViewModelBase
    {
        private bool _isChecked;
        private bool _isEnabled;

        /// <summary>
        /// Must be set before IsChecked changes, because the setter calls into it without a null
        /// check.
        /// </summary>
        public PropertyGridFlagsEnumEditorViewModel Parent { get; set; }
        
        public LazyLocalizationString Header { get; private set; }

        public object Value { get; private set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (value == _isChecked)
                {
                    return;
                }


                _isChecked = value;

                OnPropertyChanged();
                // Runs only on an actual change, after this item's own notification, so the parent
                // sees the updated IsChecked.
                Parent.OnItemIsCheckedChanged(this);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }


                _isEnabled = value;

                OnPropertyChanged();
            }
        }



        public PropertyGridFlagsEnumEditorEnumValueItemViewModel(PropertyGridFlagsEnumEditorViewModel parent, object value)
        {
            Parent = parent;
            Value = value;

            // A null value leaves Header null.
            if (value != null)
            {
                // Takes the header from the enum value's description and localizes it lazily.
                Header = new LazyLocalizationString(EnumDescriptionReflector.GetDescription(value, true).ToLocalizableText());
            }
        }
    }
}
