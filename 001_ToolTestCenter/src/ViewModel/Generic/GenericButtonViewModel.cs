/*
 * Describes one button for the wizard navigation: icon, brushes, text, tooltip, command and
 * enabled or visible state. Each of these raises a change notification only when its value
 * actually changes. Enabled and visible are not set directly: callers supply IsEnabledFunc and
 * IsVisibleFunc, and UpdateButton evaluates them into the read-only IsEnabled and IsVisible. The
 * constructor applies a style's colors, and object initializers used by callers run afterwards, so
 * they can override those colors.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;
using System;
using System.Windows.Media;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class GenericButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Public delegate fields read only by UpdateButton; a null delegate counts as true.
        /// </summary>
        public Func<bool> IsEnabledFunc;
        public Func<bool> IsVisibleFunc;

        private KnownGlyphIcon _icon;
        private Brush _foregroundColor;
        private Brush _backgroundColor;
        private LazyLocalizationString _text;
        private RelayCommand _command;
        private LazyLocalizationString _tooltip;
        /// <summary>
        /// Both start false, so a new button reports itself hidden and disabled until UpdateButton
        /// first runs.
        /// </summary>
        private bool _isVisible;
        private bool _isEnabled;
        private bool _isDefault;

        public GenericButtonViewModel()
        {
            CreateButtonBasedOnStyle(ButtonStyle.defaultButton);
        }

        public GenericButtonViewModel(ButtonStyle buttonStyle)
        {
            CreateButtonBasedOnStyle(buttonStyle);
        }

        public void UpdateButton()
        {
            // Example: with IsEnabledFunc null and IsVisibleFunc returning false, the button
            // becomes enabled but hidden.
            IsEnabled = IsEnabledFunc?.Invoke() ?? true;
            IsVisible = IsVisibleFunc?.Invoke() ?? true;
        }

        private void CreateButtonBasedOnStyle(ButtonStyle buttonStyle)
        {
            // Only defaultButton sets colors here; any other style value leaves both brushes null
            // until a caller assigns them.
            switch (buttonStyle)
            {
                case ButtonStyle.defaultButton:
                    ForegroundColor = Brushes.White;
                    BackgroundColor = Brushes.Transparent;
                    break;
            }
        }

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                if (Equals(_isDefault, value))
                    return;
                _isDefault = value;
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; nothing in this class reads it.
        /// </summary>
        public int OrderById { get; set; }

        public KnownGlyphIcon Icon
        {
            get => _icon;
            set
            {
                if (_icon == value)
                    return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public Brush BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor == value)
                    return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public Brush ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                if (_foregroundColor == value)
                    return;
                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        public LazyLocalizationString Text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public RelayCommand Command
        {
            get => _command;
            set
            {
                if (_command == value)
                    return;
                _command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        public LazyLocalizationString Tooltip
        {
            get => _tooltip;
            set
            {
                if (_tooltip == value)
                    return;
                _tooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            // Private setter, so only UpdateButton changes this value, from IsEnabledFunc.
            private set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            // Likewise changed only by UpdateButton, from IsVisibleFunc.
            private set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
