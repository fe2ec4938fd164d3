/*
 * Turns a reference measurement state into display values: a tolerance level, a localized info
 * line with age and remaining time, and an optional warning or error detail. Update is the only
 * code here that fills these from a model. Each property setter raises a change notification only
 * when the value differs, so repeated updates with the same state leave bound views untouched.
 */
using System;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    public class ReferenceMeasurementStateViewModel : ViewModelBase
    {
        /// <summary>
        /// The label starts with the "ReferenceState" text, and Update never changes it.
        /// </summary>
        private LazyLocalizationString _label = "ReferenceState".ToLocalizableText();
        private ToleranceLevel _toleranceLevel;
        private LazyLocalizationString _info;
        private ModelCheckResultViewModel _details;

        public LazyLocalizationString Label
        {
            get => _label;
            set
            {
                if (value == _label)
                    return;
                _label = value;
                OnPropertyChanged();
            }
        }

        public ToleranceLevel ToleranceLevel
        {
            get => _toleranceLevel;
            set
            {
                if (value == _toleranceLevel)
                    return;
                _toleranceLevel = value;
                OnPropertyChanged();
            }
        }

        public LazyLocalizationString Info
        {
            get => _info;
            set
            {
                if (value == _info)
                    return;
                _info = value;
                OnPropertyChanged();
            }
        }

        public ModelCheckResultViewModel Details
        {
            get => _details;
            set
            {
                if (ReferenceEquals(value, _details)) return;
                _details = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null model leaves every property as it was. The switch reads the ToleranceLevel
        /// property just assigned above, so a level outside the three handled cases shows "Unknown"
        /// and clears the detail.
        /// </summary>
        public void Update(Referencing.ReferenceMeasurementState model)
        {
            if (model == null)
                return;

            ToleranceLevel = model.ToleranceLevel;
            DateTime now = CalrefenDateTime.UtcNow;
            // Age is built from now and the measurement time. The remaining-time call below passes
            // the expiration time first and now second, which is the reverse order.
            LocalizableText age = DevicePropertiesViewModel.ReferenceTimestampToText(now, model.MeasurementTime);
            ModelCheckResultViewModel details;
            switch (ToleranceLevel)
            {
                case ToleranceLevel.NoLimits:
                    LocalizableText until = DevicePropertiesViewModel.ReferenceTimestampToText(model.ExpirationTime, now);
                    Info = new LocalizableText("ReferenceMeasurementState_OK {0:TimeUntilExpired}{1:Age}", until, age);
                    details = null;
                    break;
                case ToleranceLevel.Unsafe:
                    // Without a measurement time the format has no Age placeholder, so the age
                    // text passed along goes unused.
                    Info = new LocalizableText(model.MeasurementTime.HasValue ? "ReferenceMeasurementState_Unsafe {0:Age}" : "ReferenceMeasurementState_Unsafe", age);
                    details = ModelCheckResultViewModel.Create(ModelCheckResult.Create(model.Info, null, !model.Info.IsEncodedLocalizableText(), ModelCheckResultType.Warning));
                    break;
                case ToleranceLevel.Invalid:
                    Info = new LocalizableText(model.MeasurementTime.HasValue ? "ReferenceMeasurementState_Invalid {0:Age}" : "ReferenceMeasurementState_Invalid", age);
                    details = ModelCheckResultViewModel.Create(ModelCheckResult.Create(model.Info, null, !model.Info.IsEncodedLocalizableText(), ModelCheckResultType.Error));
                    break;
                default:
                    Info = "Unknown".ToLocalizableText();
                    details = null;
                    break;
            }

            // Details is replaced only when the result type or the message differs, and two nulls
            // count as equal. A repeated state therefore keeps the existing view model and raises
            // no new notification.
            if (Details?.Type != details?.Type || Details?.Model.Message != details?.Model.Message)
            {
                Details = details;
            }
        }
    }
}
