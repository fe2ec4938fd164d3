/*
 * Serves as the base for properties edited by picking one of several enum modes, where each mode
 * item can carry its own details view model. A subclass calls InitMode to build the mode list and
 * handles selection changes itself. It then attaches details per mode with SetModeDetails, which
 * links each details object back to its mode item and to this property.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    #region MultiModePropertyModeDetailsViewModelBase<TMode, TProperty>

    public class MultiModePropertyModeDetailsViewModelBase<TMode, TProperty> : ViewModelBase where TMode : struct, IConvertible where TProperty : MultiModePropertyViewModel<TMode>
    {
        public TProperty Property { get; internal set;}
        public EnumMemberViewModel<TMode> Parent { get; internal set; }
    }

    #endregion

    #region Property details view models

    public abstract class MultiModePropertyViewModel<TMode> : PropertyListItemViewModel where TMode: struct, IConvertible
    {
        #region Properties

        public EnumViewModel<TMode> Mode { get; private set; }

        /// <summary>
        /// Null until InitMode runs or while nothing is selected. A details object that provides
        /// custom short text wins over the mode's name.
        /// </summary>
        public override object ValueAsShortText => Mode?.SelectedItem is not {} item
            ? null
            : item.Details is IMultiModePropertyModeDetailsCustomShortTextProvider customProvider
                ? customProvider.ValueAsShortText
                : item.Name;

        #endregion

        #region Constructors

        protected MultiModePropertyViewModel(IProperty model, bool callUpdate = true, bool shouldReacSubModelChanges = false)
            : base(model, callUpdate, shouldReacSubModelChanges)
        {
        }

        #endregion

        protected void InitMode(TMode? selectedMode)
        {
            // When the model lists available values, only those of type TMode are offered;
            // otherwise the parameterless list is used.
            var modes = Model.AvailableValues?.OfType<TMode>().ToArray();
            Mode = modes == null
                ? new EnumViewModel<TMode> {SelectedValue = selectedMode}
                : new EnumViewModel<TMode>(modes) {SelectedValue = selectedMode};
            Mode.SelectedValueChanged += OnModeSelectedValueChanged;
        }

        protected abstract void OnModeSelectedValueChanged(object sender, EventArgs e);

        protected void SetModeDetails<TProperty>(TMode mode, MultiModePropertyModeDetailsViewModelBase<TMode, TProperty> details) where TProperty : MultiModePropertyViewModel<TMode>
        {
            var modeModel = Mode.Items.FirstOrDefault(x => Equals(x.Value, mode));
            // A mode not in the list is ignored, and the details stay unattached.
            if (modeModel == null)
                return;

            details.Parent = modeModel;
            // Cast through object because this can't convert to TProperty directly; it throws if
            // this isn't a TProperty.
            details.Property = (TProperty)(object)this;
            modeModel.Details = details;
        }
    }

    #endregion
}
