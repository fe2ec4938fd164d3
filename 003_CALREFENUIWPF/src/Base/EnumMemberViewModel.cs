/*
 * Wraps one enum value as a selectable list item whose texts come from reflection on the enum
 * member. The name comes from EnumDescriptionReflector, and the short name and help come from
 * ShortNameAttribute and HelpAttribute on the member's field. Init fills these texts on the first
 * access rather than in the constructor, so the owning EnumViewModel (List) may already be
 * attached and its LocalizeNames setting can decide how the name is wrapped. The Select and
 * SelectOrToggleSelection commands act on the owning list's selection, and both use IsEnabled as
 * their can-execute check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.Base
{
    /// <summary>
    /// The struct and IConvertible constraints also admit types such as int or double, so the enum
    /// requirement is enforced at run time in the constructor.
    /// </summary>
    public class EnumMemberViewModel<T> : UI.Base.ListItemViewModelBase<EnumViewModel<T>, EnumMemberViewModel<T>>
        where T : struct, IConvertible
    {
        #region Fields

        private LazyLocalizationString _name;
        private LazyLocalizationString _shortName;
        private LazyLocalizationString _help;
        private string _icon;
        private UI.Base.ViewModelBase _details;
        private bool _isEnabled = true;
        private bool _isVisible = true;
        /// <summary>
        /// This is set only at the end of Init, so the reflection work runs once per item; Name,
        /// ShortName and Help hold meaningful values only after it.
        /// </summary>
        private bool _isInitialized;

        #endregion Fields


        #region Constructors

        /// <summary>
        /// The index is a position chosen by the creator; EnumViewModel passes each value's
        /// position in its source sequence, counted before any member is removed from the list.
        /// </summary>
        public EnumMemberViewModel(T value, int index)
        {
            this.SelectCommand = new CALREFEN.UI.Base.RelayCommand(this.Select, () => this.IsEnabled);
            this.SelectOrToggleSelectionCommand = new CALREFEN.UI.Base.RelayCommand(this.SelectOrToggleSelection, () => this.IsEnabled);
            // Both commands are built before this check, but the constructor still throws
            // ArgumentException for a non-enum T, so no half-built item escapes.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type.");
            this.Value = value;
            this.Index = index;
        }

        #endregion Constructors


        #region Properties

        public T Value
        {
            get;
            private set;
        }

        public LazyLocalizationString Name
        {
            get
            {
                // Init runs on the first read or write of any lazy property and fills all of them at once,
                // so a value set afterwards is kept.
                this.Init();
                return this._name;
            }
            set
            {
                this.Init();
                if (value == this._name)
                    return;
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public LazyLocalizationString ShortName
        {
            get
            {
                this.Init();
                return this._shortName;
            }
            set
            {
                this.Init();
                if (value == this._shortName)
                    return;
                this._shortName = value;
                this.OnPropertyChanged("ShortName");
            }
        }

        public LazyLocalizationString Help
        {
            get
            {
                this.Init();
                return this._help;
            }
            set
            {
                this.Init();
                if (value == this._help)
                    return;
                this._help = value;
                this.OnPropertyChanged("Help");
            }
        }

        public string Icon
        {
            get
            {
                this.Init();
                return this._icon;
            }
            set
            {
                // Unlike the other text setters, this does not call Init, because Init never
                // writes _icon and cannot overwrite a value set here.
                if (value == this._icon)
                    return;
                this._icon = value;
                this.OnPropertyChanged("Icon");
            }
        }

        public int Index
        {
            get;
            private set;
        }

        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }

            set
            {
                if (value == this._isEnabled)
                    return;
                this._isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsVisible
        {
            get
            {
                return this._isVisible;
            }

            set
            {
                if (value == this._isVisible)
                    return;
                this._isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }

        public UI.Base.ViewModelBase Details
        {
            get
            {
                return this._details;
            }
            set
            {
                if (value == this._details)
                    return;
                this._details = value;
                this.OnPropertyChanged("Details");
            }
        }

        public CALREFEN.UI.Base.RelayCommand SelectCommand
        {
            get;
        }

        public CALREFEN.UI.Base.RelayCommand SelectOrToggleSelectionCommand
        {
            get;
        }

        #endregion Properties


        #region Methods

        private void SelectOrToggleSelection()
        {
            // Toggling lets a click clear a chosen item when the list permits an empty selection
            // or holds flags; a single-selection list that requires a value calls Select instead,
            // so a second click cannot leave it empty.
            if (this.List.AllowNoSelection || this.List.SelectionMode == CALREFEN.UI.Base.ListSelectionMode.Multiple)
                this.ToggleSelection();
            else
                this.Select();
        }

        private void Init()
        {
            if (this._isInitialized)
                return;
            // The description is taken before List is checked; when the item has no owner yet
            // (List is null) the name is localized, the same as when LocalizeNames is true.
            string description = EnumDescriptionReflector.GetDescription(this.Value);
            this._name = this.List == null || this.List.LocalizeNames ? description.ToLocalizableText() : new LazyLocalizationString(description);
            // The field is found by the member's name, formatted with the invariant culture so the
            // lookup does not vary by locale; only the first matching attribute is used.
            object[] shortNameAttributes =
                this.Value.GetType().GetField(this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).
                    GetCustomAttributes(typeof(ShortNameAttribute), false);
            // ShortName stays null when the member carries no ShortNameAttribute, and Help
            // likewise stays null without a HelpAttribute.
            this._shortName = shortNameAttributes.Length > 0 ? ((ShortNameAttribute)shortNameAttributes[0]).ShortName.ToLocalizableText() : null;
            object[] helpAttributes =
                this.Value.GetType().GetField(this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).
                    GetCustomAttributes(typeof(HelpAttribute), false);
            this._help = helpAttributes.Length > 0 ? ((HelpAttribute)helpAttributes[0]).Help.ToLocalizableText() : null;
            this._isInitialized = true;
        }

        #endregion Methods
    }
}
