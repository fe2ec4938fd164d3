/*
 * Typed view model that exposes the property's value as a Velocity: reading casts Value, writing
 * assigns it, and each value change raises a notification for Velocity so bindings refresh.
 */
using CALREFEN.Common;
using CALREFEN.Math;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class VelocityPropertyViewModel : PropertyListItemViewModel
    {
        #region Properties

        public Velocity Velocity
        {
            get => (Velocity)Value!;
            set => Value = value;
        }

        protected override void OnValueChanged()
            => OnPropertyChanged(nameof(Velocity));

        #endregion //Properties

        #region Constructors

        public VelocityPropertyViewModel(IProperty model)
            : base(model, true)
        {
        }

        #endregion //Constructors
    }
}
