/*
 * A named button whose name drives the resource keys for its icon and background brush and, by
 * default, the localization key of its header. Name, Header and Command raise change notifications
 * only when their value changes.
 */
using JetBrains.Annotations;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
    public class ButtonViewModel : ViewModelBase
    {
        private string _name;
        private LazyLocalizationString _header;

        public string Name
        {
            get { return _name; }
            [UsedImplicitly]
            set
            {
                if (value == _name)
                    return;
                
                _name = value;
                OnPropertyChanged(nameof(Name));
                // IconKey and BackgroundKey are computed from Name, so bindings to them must be
                // told to refresh whenever the name changes.
                OnPropertyChanged(nameof(IconKey));
                OnPropertyChanged(nameof(BackgroundKey));
            }
        }

        public LazyLocalizationString Header
        {
            get { return _header; }
            [UsedImplicitly]
            set
            {
                if (value == _header)
                    return;

                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

		private System.Windows.Input.ICommand _command;

        public System.Windows.Input.ICommand Command
        {
            get { return _command; }
            [UsedImplicitly]
            set
            {
                if (value == _command) return;
                _command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        /// <summary>
        /// For a Name of "Save" these give "SaveIcon" and "SaveBackgroundBrush"; derived classes
        /// may override either one.
        /// </summary>
        public virtual string IconKey => $"{Name}Icon";
        public virtual string BackgroundKey => $"{Name}BackgroundBrush";

        /// <summary>
        /// The header defaults to a lazy localization string keyed by the name plus "Header", e.g.
        /// "SaveHeader", and no command is set.
        /// </summary>
        public ButtonViewModel([NotNull] string name) 
            : this(name, new LazyLocalizationString($"{name}Header".ToLocalizableText()), null)
        {
        }

        public ButtonViewModel([NotNull] string name, [CanBeNull] System.Windows.Input.ICommand command)
            : this(name, new LazyLocalizationString($"{name}Header".ToLocalizableText()), command)
        {
        }

        /// <summary>
        /// Both shorter constructors chain here. The header may be null. All assignments go through
        /// the setters, so change notifications fire during construction.
        /// </summary>
        public ButtonViewModel([NotNull] string name, [CanBeNull] LazyLocalizationString header, 
            [CanBeNull] System.Windows.Input.ICommand command = null)
        {
            Name = name;
            Header = header;
            Command = command;
        }
    }
}
