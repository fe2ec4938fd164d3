/*
 * Exposes the property Value as a typed Length for binding, and raises a change for Length
 * whenever the underlying Value changes, so bound editors refresh.
 */
using CALREFEN.Common;
using CALREFEN.Math;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class LengthPropertyViewModel : PropertyListItemViewModel
    {
        #region Properties

        public Length Length
        {
            get => (Length)Value;
            set => Value = value;
        }

        #endregion

        #region Constructors

        public LengthPropertyViewModel(IProperty model)
            : base(model, true)
        {
        }

        #endregion

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(Length));
        }
    }
}
