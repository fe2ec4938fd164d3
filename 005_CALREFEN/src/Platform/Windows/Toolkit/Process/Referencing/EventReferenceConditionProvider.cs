/*
 * Reference-condition provider that asks an operator, through the ShowMessageBox event, to set up
 * white, black, emission or other reference conditions before referencing continues. Each Wait
 * method returns at once when the context flags say the condition is assumed fulfilled. Otherwise
 * it builds a localized MessageBoxEventArgs, raises the event synchronously and reads the Response
 * a handler put on the arguments. A null response is treated as a user-input timeout, and a
 * cancelled response raises OperationCanceledException. Black requests for units that report
 * result values for both the White and Black channels are redirected to the transmission white
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Referencing;

namespace CALREFEN.Platform.Windows.Toolkit.Process.Referencing
{
    public class EventReferenceConditionProvider : DefaultReferenceConditionProvider
    {
        /// <summary>
        /// Subscribers must fill in Response before returning. With no subscriber, Response stays
        /// null and every prompt ends in the timeout exception.
        /// </summary>
        public event EventHandler<MessageBoxEventArgs> ShowMessageBox;

        protected override void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // The flag skips the prompt entirely, so no event is raised and no user-input
            // exception can occur.
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // The key with its {0} placeholder is localized first and the unit's Name is inserted
            // afterwards, so translations must keep the placeholder.
            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION".Localize(),
                string.Format("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}".Localize(), spectralMeasurementUnit.Name), 1, 64);
            // With no explicit buttons, Button value 1 makes PrepareButtons produce Ok and Cancel
            // labels, and false leaves HelpButton empty.
            arg.PrepareButtons(null, false);
            // The event is raised synchronously, so Response must be set by the time Invoke
            // returns. Any waiting for the operator happens inside the handler on this thread.
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            // Null means no answer came back and is reported with a localizable timeout text. An
            // answer with IsCancelled set aborts referencing as cancelled.
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForTransmissionWhiteMultiple(
            IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // The whole request text from GetTransmissionReferenceRequest goes through Localize,
            // whereas the single-unit version formats a name into a localized template.
            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION".Localize(),
                GetTransmissionReferenceRequest(measurementUnits).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForReferenceCondition(ReferenceConditionType conditionType, int groupIndex,
            IMeasurementUnit measurementUnit, CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Wraps the single unit in a one-element list and delegates, so single and multiple
            // condition prompts share one implementation.
            WaitForReferenceConditionMultiple(conditionType,
                groupIndex,
                new List<IMeasurementUnit>
                {
                    measurementUnit
                },
                cancellationToken, contextFlags);
        }

        protected override void WaitForReferenceConditionMultiple(ReferenceConditionType conditionType,
            int groupIndex,
            IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // Both the title and the message depend on the condition type and the units.
            // GetConditionRequestTitle and GetConditionRequest build them, and the results are
            // then localized.
            MessageBoxEventArgs arg = new MessageBoxEventArgs(GetConditionRequestTitle(conditionType, measurementUnits).Localize(),
                GetConditionRequest(conditionType, measurementUnits).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // true is passed here and false in the black prompts, which otherwise use the same
            // GetReflectionReferenceRequest call.
            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_WHITE_MANUAL".Localize(),
                GetReflectionReferenceRequest(spectralMeasurementUnit, true).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForReflectionWhiteMultiple(
            IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_WHITE_MANUAL".Localize(),
                GetReflectionReferenceRequest(measurementUnits, true).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForEmission(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // Emission prompts follow the same flag, button and response rules as the white
            // prompts.
            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_EMISSION_MANUAL".Localize(),
                GetEmissionReferenceRequest(spectralMeasurementUnit).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForEmissionMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_EMISSION_MANUAL".Localize(),
                GetEmissionReferenceRequest(measurementUnits).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // A unit that reports more than zero result values for both the White and Black
            // channels gets the transmission white prompt instead. For example, counts of 3 and 1
            // take this branch, while 3 and 0 fall through to the black prompt.
            if (spectralMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.White) > 0 &&
               spectralMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.Black) > 0)
            {
                // The delegated call repeats the flag check and raises its own prompt, so only one
                // message box is shown.
                WaitForTransmissionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
                return;
            }

            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_BLACK_MANUAL".Localize(),
                GetReflectionReferenceRequest(spectralMeasurementUnit, false).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            // Here a missing response raises OperationCanceledException carrying the timeout text,
            // so callers that catch cancellation also catch a timeout from this prompt.
            if (response == null)
                throw new OperationCanceledException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AssumeReferenceConditionAsFulfilled))
                return;

            // Only the first unit decides the branch. A null or empty sequence gives null and
            // falls through to the black reflection prompt.
            var firstMeasurementUnit = measurementUnits?.FirstOrDefault();
            if (firstMeasurementUnit != null &&
                firstMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.White) > 0 &&
                firstMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.Black) > 0)
            {
                // All units, not just the first, are passed on to the transmission white prompt.
                WaitForTransmissionWhiteMultiple(measurementUnits, cancellationToken, contextFlags);
                return;
            }

            MessageBoxEventArgs arg = new MessageBoxEventArgs("TITLE_REFERENCE_BLACK_MANUAL".Localize(),
                GetReflectionReferenceRequest(measurementUnits, false).Localize(), 1, 64);
            arg.PrepareButtons(null, false);
            ShowMessageBox?.Invoke(this, arg);
            IInputResponse response = arg.Response;
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }
    }
}
