/*
 * Decides, for each referencing step, whether a filter changer produces the reference condition or
 * the user must set it up through a dialog. Each single-unit Wait method wraps its unit in a list
 * and forwards to its Multiple variant. Each Multiple variant reads TbiForRef and the column names
 * from FilterChangerManager. It then moves the changer either to the matching column or to its
 * open position. Only when no column was used does it ask the user: with the custom message if one
 * is set, otherwise with the base class dialog. FilterChangerManager is assigned by
 * TcReferencingService during OnInit; while it is null, no step moves hardware and all steps take
 * the dialog path.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Referencing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Core
{
    public class TcReferenceConditionProvider : CALREFEN.Toolkit.Process.Referencing.DialogReferenceConditionProvider
    {
        /// <summary>
        /// Null means no step drives a filter changer.
        /// </summary>
        public TcFilterChangerManager? FilterChangerManager { get; set; }
        /// <summary>
        /// These custom dialog texts replace the base class dialog for their step; null means the
        /// base dialog is used.
        /// </summary>
        public string? ReflectionWhiteMessage { get; set; }
        public string? ReflectionBlackMessage { get; set; }
        public string? TransmissionWhiteMessage { get; set; }
        public string? DarkMessage { get; set; }

        public TcReferenceConditionProvider(IInputRequestManager inputRequestManager) : base(inputRequestManager)
        {
        }

        protected override void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            WaitForTransmissionWhiteMultiple(new List<ISpectralMeasurementUnit>() { spectralMeasurementUnit }, cancellationToken, contextFlags);
        }

        protected override void WaitForTransmissionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // The changer is driven only when TbiForRef is set and RequiredFilterChangers reports
            // at least one changer for it.
            var tbi = FilterChangerManager?.TbiForRef;
            var gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            // Transmission white uses the max column, the same column as reflection white.
            var position = !string.IsNullOrEmpty(FilterChangerManager?.CurrentColumnMaxForRef) && gotoFilterChanger
                ? FilterChangerManager.CurrentColumnMaxForRef : null;
            // With a column, the changer produces the condition itself. Without one but with a
            // changer present, the changer moves to its open position so the user can set the
            // condition by hand.
            if (position != null)
            {
                TcFilterChangerManager.MoveFilterChangerTo(tbi!, position);
            }
            else
            {
                if (gotoFilterChanger)
                {
                    TcFilterChangerManager.MoveToOpenPos(default);
                }
            }

            // No dialog when the changer was positioned, or when there is no input request
            // manager; in both cases the step returns without waiting.
            var useDialog = position == null && _inputRequestManager != null;
            if (useDialog)
            {
                if (TransmissionWhiteMessage != null)
                {
                    ShowMessage(
                        (string)new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION"),
                        TransmissionWhiteMessage, cancellationToken);
                }
                else
                {
                    base.WaitForTransmissionWhiteMultiple(measurementUnits, cancellationToken, contextFlags);
                }
            }
        }

        protected override void WaitForReferenceCondition(ReferenceConditionType conditionType, int groupIndex, IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            WaitForReferenceConditionMultiple(conditionType, groupIndex, new List<IMeasurementUnit>() { measurementUnit }, cancellationToken, contextFlags);
        }

        /// <summary>
        /// Maps the condition type to a column: DarkInSpectrometer to the dark column,
        /// ReflectionWhite to max, ReflectionBlack to min. Any other type, or an empty column name,
        /// leaves position null, so a present changer goes to its open position.
        /// </summary>
        protected override void WaitForReferenceConditionMultiple(ReferenceConditionType conditionType, int groupIndex, IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var tbi = FilterChangerManager?.TbiForRef;
            bool gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            // A null sequence becomes an empty list, so the message lookup and the base call get a
            // usable list.
            var mus = measurementUnits?.ToList() ?? new List<IMeasurementUnit>();
            string? position = null;
            if (gotoFilterChanger)
            {
                if (conditionType == ReferenceConditionType.DarkInSpectrometer &&
                    !string.IsNullOrEmpty(FilterChangerManager!.CurrentColumnDarkForRef))
                {
                    position = FilterChangerManager.CurrentColumnDarkForRef;
                }
                else if (conditionType == ReferenceConditionType.ReflectionWhite &&
                    !string.IsNullOrEmpty(FilterChangerManager!.CurrentColumnMaxForRef))
                {
                    position = FilterChangerManager.CurrentColumnMaxForRef;
                }
                else if (conditionType == ReferenceConditionType.ReflectionBlack &&
                    !string.IsNullOrEmpty(FilterChangerManager!.CurrentColumnMinForRef))
                {
                    position = FilterChangerManager.CurrentColumnMinForRef;
                }
            }
            if (position != null)
            {
                TcFilterChangerManager.MoveFilterChangerTo(tbi!, position);
            }
            else
            {
                if (gotoFilterChanger)
                {
                    TcFilterChangerManager.MoveToOpenPos(default);
                }
            }

            var useDialog = position == null && _inputRequestManager != null;
            if (useDialog)
            {
                // A null message, as for condition types without a custom text, routes to the base
                // dialog instead.
                var message = GetConditionRequestMessage(conditionType, mus);
                if (message != null)
                {
                    // The title comes from the base class's title for this condition and units,
                    // converted to localized text.
                    string title = (string)GetConditionRequestTitle(conditionType, mus).ToLocalizableText();
                    ShowMessage(title, message, cancellationToken);
                }
                else
                {
                    base.WaitForReferenceConditionMultiple(conditionType, groupIndex, mus, cancellationToken, contextFlags);
                }
            }
        }

        protected override void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            WaitForReflectionWhiteMultiple(new List<ISpectralMeasurementUnit>() { spectralMeasurementUnit }, cancellationToken, contextFlags);
        }

        protected override void WaitForReflectionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var tbi = FilterChangerManager?.TbiForRef;
            bool gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            var position = !string.IsNullOrEmpty(FilterChangerManager?.CurrentColumnMaxForRef) && gotoFilterChanger
                ? FilterChangerManager.CurrentColumnMaxForRef : null;
            if (position != null)
            {
                TcFilterChangerManager.MoveFilterChangerTo(tbi!, position);
            }
            else
            {
                if (gotoFilterChanger)
                {
                    TcFilterChangerManager.MoveToOpenPos(default);
                }
            }

            var useDialog = position == null && _inputRequestManager != null;
            if (useDialog)
            {
                if (ReflectionWhiteMessage != null)
                {
                    ShowMessage(
                        (string)new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL"),
                        ReflectionWhiteMessage, cancellationToken);
                }
                else
                {
                    base.WaitForReflectionWhiteMultiple(measurementUnits, cancellationToken, contextFlags);
                }
            }
        }

        protected override void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            WaitForBlackMultiple(new List<ISpectralMeasurementUnit>() { spectralMeasurementUnit }, cancellationToken, contextFlags);
        }

        protected override void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var tbi = FilterChangerManager?.TbiForRef;
            bool gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            var position = !string.IsNullOrEmpty(FilterChangerManager?.CurrentColumnMinForRef) && gotoFilterChanger
                ? FilterChangerManager.CurrentColumnMinForRef : null;
            if (position != null)
            {
                TcFilterChangerManager.MoveFilterChangerTo(tbi!, position);
            }
            else
            {
                if (gotoFilterChanger)
                {
                    TcFilterChangerManager.MoveToOpenPos(default);
                }
            }

            var useDialog = position == null && _inputRequestManager != null;
            if (useDialog)
            {
                if (ReflectionBlackMessage != null)
                {
                    ShowMessage(
                        (string)new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                        ReflectionBlackMessage, cancellationToken);
                }
                else
                {
                    base.WaitForBlackMultiple(measurementUnits, cancellationToken, contextFlags);
                }
            }
        }

        /// <summary>
        /// Reports false whenever the changer has a dark column for the current Tbi, so that case
        /// is served by WaitForDarkMultiple moving the changer; otherwise the base decides.
        /// </summary>
        public override bool CanProvideDarkCondition(ISpectralMeasurementUnit measurementUnit)
        {
            var tbi = FilterChangerManager?.TbiForRef;
            bool gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            var position = !string.IsNullOrEmpty(FilterChangerManager?.CurrentColumnDarkForRef) && gotoFilterChanger
                ? FilterChangerManager.CurrentColumnDarkForRef : null;
            if (position != null)
            {
                return false;
            }
            return base.CanProvideDarkCondition(measurementUnit);
        }

        protected override void WaitForDark(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
            WaitForDarkMultiple(new List<ISpectralMeasurementUnit>() { spectralMeasurementUnit }, cancellationToken, dark, contextFlags);
        }

        /// <summary>
        /// With dark true and a dark column, the changer moves there and no dialog follows.
        /// Otherwise a present changer goes to its open position. When darkness is wanted but there
        /// is no dark column, the changer then moves on to its fallback close position.
        /// </summary>
        protected override void WaitForDarkMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var tbi = FilterChangerManager?.TbiForRef;
            bool gotoFilterChanger = tbi != null && TcFilterChangerManager.RequiredFilterChangers(tbi) > 0;
            var position = !string.IsNullOrEmpty(FilterChangerManager?.CurrentColumnDarkForRef) && gotoFilterChanger
                ? FilterChangerManager.CurrentColumnDarkForRef : null;
            if (position != null && dark)
            {
                TcFilterChangerManager.MoveFilterChangerTo(tbi!, position);
            }
            else
            {
                if (gotoFilterChanger)
                {
                    TcFilterChangerManager.MoveToOpenPos(default);
                    if (position == null && dark)
                    {
                        TcFilterChangerManager.MoveToFallbackClosePos();
                    }
                }
            }

            // Unlike the other steps, the dialog also appears when dark is false even if a dark
            // column exists; e.g. dark false with a dark column set opens the changer and then
            // shows DarkMessage or the base dialog.
            var useDialog = position == null || !dark;

            if (useDialog)
            {
                if (_inputRequestManager != null)
                {
                    if (DarkMessage != null)
                    {
                        ShowMessage(
                            (string)new LocalizableText("TITLE_REFERENCE_INTERNAL"),
                            DarkMessage, cancellationToken);
                    }
                    else
                    {
                        base.WaitForDarkMultiple(measurementUnits, cancellationToken, dark, contextFlags);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks for up to UserInteractionTimeout. A null response raises the localized timeout
        /// ApplicationException and a cancelled one raises OperationCanceledException, so the
        /// referencing step stops in both cases.
        /// </summary>
        private IInputResponse ShowMessage(string title, string message, CancellationToken cancellationToken)
        {
            // The request is tagged with the runtime type name of this provider.
            var request = new DialogRequest(this.GetType().Name, title, message);
            var response = _inputRequestManager!.RequestAndWaitForResponse(request, this.UserInteractionTimeout, cancellationToken);
            if (response == null)
            {
                throw new ApplicationException((string)"REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            }
            else if (response.IsCancelled)
            {
                throw new OperationCanceledException();
            }
            return response;

        }

        /// <summary>
        /// ReflectionBlack keeps the black message only when every unit is spectral and
        /// reflection-only. One other unit, e.g. a transmission-capable one among reflection units,
        /// switches to the transmission white text. An empty list passes All and keeps the black
        /// message.
        /// </summary>
        private string? GetConditionRequestMessage(ReferenceConditionType conditionType, IEnumerable<IMeasurementUnit> measurementUnits)
        {
            switch (conditionType)
            {
                case ReferenceConditionType.ReflectionBlack:
                    string? message2 = ReflectionBlackMessage;
                    if (!measurementUnits.All(mu => (mu is ISpectralMeasurementUnit sMu) && sMu.IsReflectionOnly()))
                    {
                        message2 = TransmissionWhiteMessage;
                    }
                    return message2;
                case ReferenceConditionType.ReflectionWhite:
                    return ReflectionWhiteMessage;
                case ReferenceConditionType.DarkInSpectrometer:
                    return DarkMessage;
                default:
                    return null;
            }
        }

    }
}
