/*
 * A row in the input result list that wraps one InputResultDescription, shows its localized name,
 * type and description, and holds the user's text Value. Each change of Value revalidates the text
 * through TryGetValue and sets HasError, which notifies the owning list, and marks the row for
 * applying. GetValue and TryGetValue convert the text according to the description's result type.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ResultView;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductMeasurementPage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class InputResultListItemViewModel : ListItemViewModelBase<InputResultListViewModel, InputResultListItemViewModel>, ILocalizableViewModel
    {
        private LazyLocalizationString _name;
        private LazyLocalizationString _type;
        private string _value;
        private bool _hasError;
        private LazyLocalizationString _description;
        private bool _isOptional;
        private bool _shouldApply;

        public InputResultDescription Model { get; private set; }

        public LazyLocalizationString Name
        {
            get { return _name; }
            private set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public LazyLocalizationString Type
        {
            get { return _type; }
            private set
            {
                if (value == _type) return;
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
                // Null or empty text is never an error; otherwise it is an error when conversion
                // returns null. For example, "abc" for a Number gives null, so HasError becomes
                // true. Any non-empty text for a type other than Number or Text is an error,
                // because the default case returns null.
                HasError = !string.IsNullOrEmpty(value) && TryGetValue() == null;
                // Any real change marks the row for applying, including the default value assigned
                // in the constructor. A null default leaves ShouldApply false, because the early
                // return skips this line.
                ShouldApply = true;
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value == _hasError) return;
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
                // List is not yet set while the constructor assigns Value, so the call is skipped
                // then.
                List?.OnItemHasErrorChanged();
            }
        }

        public LazyLocalizationString Description
        {
            get { return _description; }
            private set
            {
                if (value == _description) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsOptional
        {
            get { return _isOptional; }
            set
            {
                if (value == _isOptional) return;
                _isOptional = value;
                OnPropertyChanged(nameof(IsOptional));
            }
        }

        public bool ShouldApply
        {
            get { return _shouldApply; }
            set
            {
                if (value == _shouldApply) return;
                _shouldApply = value;
                OnPropertyChanged(nameof(ShouldApply));
            }
        }

        public void Update()
        {
            Name = new LazyLocalizationString(Model.Name);
            // A null description stays null instead of being wrapped.
            Description = Model.Description != null ? new LazyLocalizationString(Model.Description) : null;
            IsOptional = Model.IsOptional;

            Localize();
        }

        public InputResultListItemViewModel(InputResultDescription model, ICommand leftDoubleClickCommand)
        {
            // Model must be set before Value, because the Value setter calls TryGetValue, which
            // reads Model.ResultType.
            Model = model;
            LeftDoubleClickCommand = leftDoubleClickCommand;
            Value = Model.DefaultValue;
            Update();
        }

        public void Localize()
        {
            // The type label is built from the description of the ResultType enum value, turned
            // into localizable text.
            Type = EnumDescriptionReflector.GetDescription(Model.ResultType, true).ToLocalizableText();
        }

        /// <summary>
        /// Does the same conversion as TryGetValue, but a failed number conversion is logged as an
        /// error before null is returned.
        /// </summary>
        public object GetValue()
        {
            switch (Model.ResultType)
            {
                case InputResultType.Number:
                    try
                    {
                        return Value.ToDouble();
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                        return null;
                    }

                case InputResultType.Text:
                    return Value;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Used for validation, so conversion failures return null without logging. Number gives a
        /// double, Text gives the raw string, and any other type gives null.
        /// </summary>
        public object TryGetValue()
        {
            switch (Model.ResultType)
            {
                case InputResultType.Number:
                    try
                    {
                        return Value.ToDouble();
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                case InputResultType.Text:
                    return Value;

                default:
                    return null;
            }
        }
    }
}
