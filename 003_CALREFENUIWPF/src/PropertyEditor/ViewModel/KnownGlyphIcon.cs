/*
 * Edits a property whose value is a KnownGlyphIcon through a selectable enum list that can be
 * maximized. The list's selection and the property Value are kept in step both ways: choosing an
 * item writes Value, and OnUpdate pushes Value back into the selection. While OnUpdate does that,
 * the change handler is detached, so the sync doesn't echo back into Value. An optional property
 * with no value shows the model's default icon, or no selection when the model has none.
 */
using CALREFEN.Common;
using CALREFEN.UI.WPF.Resources.Icons;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class KnownGlyphIconPropertyViewModel : PropertyListMaximizableItemViewModel
    {
        private Base.EnumViewModel<KnownGlyphIcon> _values;
        private bool _isOptional;

        #region Properties

        public Base.EnumViewModel<KnownGlyphIcon> Values
        {
            get => _values;
            set
            {
                if (value == _values)
                    return;

                if (_values != null)
                    _values.SelectedValueChanged -= OnSelectedValueChanged;
                _values = value;

                OnPropertyChanged(nameof(Values));

                if (_values != null)
                {
                    // An optional property with no value of its own shows the model default
                    // instead; otherwise Value is cast straight to KnownGlyphIcon.
                    if (IsOptional && Value == null)
                    {
                        if (Model.DefaultValue == null)
                            _values.SelectedValue = null;
                        else
                            _values.SelectedValue = (KnownGlyphIcon)Model.DefaultValue;
                    }
                    else
                        _values.SelectedValue = (KnownGlyphIcon)Value;

                    // Subscribed only after the initial selection is set, so that first selection
                    // doesn't write back into Value.
                    _values.SelectedValueChanged += OnSelectedValueChanged;
                }
            }
        }

        private void OnSelectedValueChanged(object sender, System.EventArgs e)
        {
            // A cleared selection stores the enum's default member, not null.
            Value = _values.SelectedValue.GetValueOrDefault();
        }

        public bool IsOptional
        {
            get => _isOptional;
            set
            {
                if (value == _isOptional)
                    return;

                _isOptional = value;

                OnPropertyChanged(nameof(IsOptional));
            }
        }

        #endregion

        #region Constructors

        public KnownGlyphIconPropertyViewModel(IProperty property)
            : base(property)
        {
            // Set before Values, because the Values setter reads IsOptional to pick the initial
            // selection.
            IsOptional = Model.IsOptional;

            Values = new Base.EnumViewModel<KnownGlyphIcon>();
            foreach (var value in Values.Items)
                value.LeftDoubleClickCommand = MinimizeCommand;
        }

        #endregion

        #region Methods

        protected override void OnIsDefaultChanged()
        {
            Value = IsDefault ? null : Model.Value;
        }

        protected override void OnUpdate()
        {                                                        
            _values.SelectedValueChanged -= OnSelectedValueChanged;
            if (IsOptional && Value == null)
            {
                if (Model.DefaultValue == null)
                    _values.SelectedValue = null;
                else
                    _values.SelectedValue = (KnownGlyphIcon)Model.DefaultValue;
            }
            else
                _values.SelectedValue = (KnownGlyphIcon)Value;
            _values.SelectedValueChanged += OnSelectedValueChanged;

            // A null Value counts as the default state.
            IsDefault = Value == null;
        }

        #endregion
    }
}
