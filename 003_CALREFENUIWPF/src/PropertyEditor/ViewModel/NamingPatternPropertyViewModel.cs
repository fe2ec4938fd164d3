/*
 * Edits a NamingPattern through four separately bound fields: Pattern, Preview, DotDotDot and
 * IsValid. Each field setter builds a fresh NamingPattern from all four fields and stores it as
 * Value, while OnUpdate copies an incoming Value back into the fields. When the model has a
 * description, it is shown as a non-localized help message.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class NamingPatternPropertyViewModel : PropertyListItemViewModel
    {
        /// <summary>
        /// Local copies of the pattern's parts. They are the source for every rebuilt
        /// NamingPattern, so all four must be current before any setter fires.
        /// </summary>
        private string _pattern;
        private string _preview;
        private bool _dotdotdot;
        private bool _isValid;
        private ModelCheckResultViewModel _help;

        #region Properties

        public NamingPattern NamingPatternValue
        {
            get => (NamingPattern)Value;
            set => Value = value;
        }

        public string Pattern
        {
            get => _pattern;
            set
            {
                if (value == _pattern)
                    return;

                _pattern = value;
                OnPropertyChanged(nameof(Pattern));

                UpdateNamingPattern();
            }
        }

        public string Preview
        {
            get => _preview;
            set
            {
                if (value == _preview)
                    return;

                _preview = value;
                OnPropertyChanged(nameof(Preview));

                UpdateNamingPattern();
            }
        }

        public bool DotDotDot
        {
            get => _dotdotdot;
            set
            {
                if (value == _dotdotdot)
                    return;

                _dotdotdot = value;
                OnPropertyChanged(nameof(DotDotDot));

                UpdateNamingPattern();
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (value == _isValid)
                    return;

                _isValid = value;
                OnPropertyChanged(nameof(IsValid));

                UpdateNamingPattern();
            }
        }

        public ModelCheckResultViewModel Help
        {
            get => _help;
            set
            {
                if (value == _help)
                    return;

                _help = value;
                OnPropertyChanged(nameof(Help));
            }
        }

        #endregion

        #region Constructors

        public NamingPatternPropertyViewModel(IProperty model)
            : base(model, true)
        {
            // A null or empty description creates no help, so Help stays null.
            if (!string.IsNullOrEmpty(model.Description))
                Help = new ModelCheckResultViewModel(new ModelCheckResult { IsLocalized = false, Message = model.Description }, null);
        }

        #endregion

        #region Methods

        private void UpdateNamingPattern()
        {
            // Replaces the whole value object, so a change to one field also writes the other
            // three as they are held locally.
            NamingPatternValue = new NamingPattern
            {
                Pattern = _pattern,
                Preview = _preview,
                DotDotDot = _dotdotdot,
                IsValid = _isValid
            };
        }

        protected override void OnUpdate()
        {
            // A null Value leaves the fields as they were.
            if (NamingPatternValue == null)
                return;

            // Only parts that differ raise a change; if only Preview differs, only Preview is
            // announced.
            if (_pattern != NamingPatternValue.Pattern)
            {
                // Fields are written directly, not through the setters, because a setter would
                // rebuild the NamingPattern and write Value again while it is being read.
                _pattern = NamingPatternValue.Pattern;
                OnPropertyChanged(nameof(Pattern));
            }

            if (_preview != NamingPatternValue.Preview)
            {
                _preview = NamingPatternValue.Preview;
                OnPropertyChanged(nameof(Preview));
            }

            if (_dotdotdot != NamingPatternValue.DotDotDot)
            {
                _dotdotdot = NamingPatternValue.DotDotDot;
                OnPropertyChanged(nameof(DotDotDot));
            }

            if (_isValid != NamingPatternValue.IsValid)
            {
                _isValid = NamingPatternValue.IsValid;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(NamingPatternValue));
        }

        #endregion
    }
}
