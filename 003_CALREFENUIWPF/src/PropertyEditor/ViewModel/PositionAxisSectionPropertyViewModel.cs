/*
 * Edits a PositionAxisSection through its Title, From and To parts. Each part setter rebuilds the
 * whole section from the three held fields and stores it as Value. OnUpdate copies an incoming
 * section back into the fields, and OnValueChanged re-announces all three so bindings reread them.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class PositionAxisSectionPropertyViewModel : PropertyListItemViewModel
    {
        private string _title;
        private Length? _from;
        private Length? _to;

        #region Properties

        public PositionAxisSection Section
        {
            get => (PositionAxisSection)Value;
            set => Value = value;
        }

        private void UpdateSection()
        {
            Section = new PositionAxisSection
            {
                Title = Title,
                From = From,
                To = To
            };
        }

        /// <summary>
        /// An empty section shows nothing. Otherwise the bounds' SI values, in metres, are
        /// multiplied by 1000, so 0.25 m to 1.5 m reads as 250...1500.
        /// </summary>
        public override object ValueAsShortText => Section.IsEmpty ? null : new LocalizableText(false, "{0}...{1}", From?.SiValue * 1000, To?.SiValue * 1000);

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title)
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));

                // Rebuilds the section from all three fields, so they must match the current
                // section before any one is edited.
                UpdateSection();
            }
        }

        public Length? From
        {
            get => _from;
            set
            {
                // Uses nullable equality, so setting null twice or the same length again is
                // ignored.
                if (value == _from)
                    return;

                _from = value;
                OnPropertyChanged(nameof(From));

                UpdateSection();
            }
        }

        public Length? To
        {
            get => _to;
            set
            {
                if (value == _to)
                    return;

                _to = value;
                OnPropertyChanged(nameof(To));

                UpdateSection();
            }
        }

        #endregion

        #region Constructors

        public PositionAxisSectionPropertyViewModel(IProperty model)
            : base(model, true)
        {
        }

        #endregion

        protected override void OnUpdate()
        {                                                        
            // Writes the fields directly so no setter rebuilds the section; only the parts that
            // differ raise a change.
            if (_title != Section.Title)
            {
                _title = Section.Title;
                OnPropertyChanged(nameof(Title));
            }

            if (_from != Section.From)
            {
                _from = Section.From;
                OnPropertyChanged(nameof(From));
            }

            if (_to != Section.To)
            {
                _to = Section.To;
                OnPropertyChanged(nameof(To));
            }
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(From));
            OnPropertyChanged(nameof(To));
        }
    }
}
