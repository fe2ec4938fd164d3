using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Driver;
using CALREFEN.Process;
using CALREFEN.Referencing;
using CALREFEN.Referencing.Interface;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Connects the referencing base service to the application event manager and the input request
    /// manager; both may be null, which disables events or dialogs respectively.
    /// </summary>
    public class ToolkitReferencingService : CalrefenReferencingService
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="name">An unique name which identifies the service instance</param>
        /// <param name="measurementUnits">Specificies all managed measurement units</param>
        /// <param name="eventManager">The toolkit application event manager</param>
        /// <param name="inputManager">The input request manager to be used for getting user interaction response events</param>
        public ToolkitReferencingService(
            string name,
            IEnumerable<IMeasurementUnit> measurementUnits,
            IReferenceEvents eventManager,
            IInputRequestManager inputManager)
            : base(name, measurementUnits)
        {
            EventManager = eventManager;
            InputManager = inputManager;
        }

        protected IReferenceEvents EventManager;

        protected IInputRequestManager InputManager;


        /// <summary>
        ///     Method is called by base class when Init function terminates successfully
        /// </summary>
        protected override bool OnInit()
        {
            // The base result is ignored; this override always reports success.
            base.OnInit();

            // Subscribing in OnInit and unsubscribing in OnDeinit keeps the handler count balanced
            // across repeated init/deinit cycles.
            if(EventManager != null)
                EventManager.ReferenceMeasurementRequested += OnReferenceMeasurementRequested;

            return true;
        }

        /// <summary>
        ///     Method is called by base class when Deinit function has been executed
        /// </summary>
        protected override void OnDeinit()
        {
            base.OnDeinit();

            if(EventManager != null)
                EventManager.ReferenceMeasurementRequested -= OnReferenceMeasurementRequested;
        }

        /// <summary>
        ///     Returns an instance of implementation of the IReferenceConditionProvider interface to be used from the base class
        /// </summary>
        /// <returns>A reference condition provider instance</returns>
        protected override IReferenceConditionProvider GetReferenceConditionProvider()
        {
            // Without an input manager the default provider is used, so references run with no
            // operator confirmation.
            return InputManager != null ? new DialogReferenceConditionProvider(InputManager) : (IReferenceConditionProvider) new DefaultReferenceConditionProvider();
        }

        /// <summary>
        ///     Eventhandler for external reference request events from the application event manager
        /// </summary>
        /// <param name="sender">Sender instance of the event</param>
        /// <param name="args">Event args of the event</param>
        private void OnReferenceMeasurementRequested(object sender, ReferenceMeasurementRequestEventArgs args)
        {
            // A null, empty or whitespace controller name addresses every service; otherwise only
            // the matching name proceeds.
            if(!string.IsNullOrWhiteSpace(args.ProcessControllerName) && !args.ProcessControllerName.Equals(Name))
                return;

            if(args.ReferenceMeasurementType == ReferenceMeasurementType.ExternalRequest)
                ExternalReference(args.MeasurementUnitName, ReferencingServiceExecutionContextFlags.ExternalReference);
        }

        /// <summary>
        ///     Called by the process controller base class to invoke the measurement reference finished event
        /// </summary>
        /// <param name="args">Event args indicating measurement reference finished</param>
        protected override void InvokeReferenceFinishedEvent(ReferenceMeasurementFinishedEventArgs args)
        {
            try
            {
                // Event delivery failures are logged and swallowed so the base notification below
                // still runs.
                EventManager?.Fire("topic://ApplicationController/ReferenceMeasurementFinished", this, args);
            }
            catch(Exception exp)
            {
                Logger.Error(Name, "Error while invoking reference finished event: " + exp.GetWellFormatedExceptionTree());
            }

            base.InvokeReferenceFinishedEvent(args);
        }

        /// <summary>
        ///     Called by the process controller base class to invoke a system event
        /// </summary>
        /// <param name="message">Message string</param>
        /// <param name="logLevel">Indicates the log level and criticality</param>
        /// <param name="needsAcknowledge">Indicates whether user acknowledgement is needed by the system to hide this message</param>
        /// <param name="suppressableId">Indicates whether this system event should be managed (suppressed) automatically by the host application</param>
        protected override void InvokeSystemEvent(string message, LogLevel logLevel, string category, bool needsAcknowledge, string suppressableId = null)
        {
            try
            {
                // Failures while building or firing the event are only logged, so reporting a
                // system event never throws into the referencing flow.
                SystemEvent systemEvent = new SystemEvent(message, logLevel, category)
                {
                    NeedsAcknowledge = needsAcknowledge,
                    SuppressableId = suppressableId
                };

                EventManager?.Fire("topic://ApplicationController/SystemEvent", this, new SystemEventArgs(systemEvent));
            }
            catch(Exception exp)
            {
                Logger.Error(Name, "Error invoking system event: " + exp.GetWellFormatedExceptionTree());
            }
        }


        /// <summary>
        ///     Method which will be called in case of a reference error which needs to advise the user
        /// </summary>
        /// <param name="inputRequest">An instance of the input request which needs to be accepted</param>
        /// <returns>A value indicating if the input request was canceled by the user (response indicating true)</returns>
        protected override bool AcceptReferenceMsgBox(IInputRequest inputRequest)
        {
            // Without an input manager this returns false, meaning not cancelled.
            // TimeSpan.MaxValue makes the wait effectively unbounded.
            return InputManager?.RequestAndWaitForResponse(inputRequest, TimeSpan.MaxValue, CancellationToken.None).IsCancelled ?? false;
        }

        protected override void OnWillRejectReferenceMeasurement(IMeasurementUnit measurementUnit,
            ReferenceMeasurementResultBase result,
            ToleranceLevel oldToleranceLevel, bool showReferenceResultWarningDialogs)
        {
            // The base handling runs first; the error dialog is only an extra notice and its
            // response is ignored.
            base.OnWillRejectReferenceMeasurement(measurementUnit, result, oldToleranceLevel, showReferenceResultWarningDialogs);

            if(InputManager == null || !showReferenceResultWarningDialogs)
                return;

            DialogRequest dialogRequest = new DialogRequest("Referencing"
                , new LocalizableText("CAPTION_Error_During_Reference")
                , result.ExceptionMessage
                , MessageDialogStyle.Exclamation
                , InputRequestScope.Local
                , new[] { (string) new LocalizableText("OK") });

            // Blocks until the operator presses OK; no token is passed, so cancellation cannot end
            // this wait.
            InputManager.RequestAndWaitForResponse(dialogRequest, TimeSpan.MaxValue, CancellationToken.None);
        }

        protected override void WaitForTransmissionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if(InputManager == null)
                return;

            // Checked before showing the dialog so an already cancelled run does not prompt the
            // operator.
            cancellationToken.ThrowIfCancellationRequested();

            IInputResponse inputResponse = InputManager.RequestAndWaitForResponse(
                new DialogRequest(
                    Name,
                    new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_TRANSMISSION"),
                    DefaultReferenceConditionProvider.GetTransmissionReferenceRequest(measurementUnits),
                    InputRequestScope.Local),
                UserInteractionTimeout, cancellationToken);
            // A timeout aborts with an exception, while an operator cancel below cancels the whole
            // run through the current token source instead of throwing.
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));

            // Cancelling the service-wide source stops the remaining referencing steps, not just
            // this dialog.
            if(inputResponse.IsCancelled)
                CurrentCancellationTokenSource.Cancel();
        }

        protected override void WaitForReflectionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if(InputManager == null)
                return;

            cancellationToken.ThrowIfCancellationRequested();
            LocalizableText title;
            LocalizableText message;
            // Probe sensors get a dedicated message listing the unit names one per line instead of
            // the reflection white text.
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.ReferencingProbeSensors))
            {
                string measurementUnitNames = string.Join(Environment.NewLine, measurementUnits.Select(m => m.Name));
                title = new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_PROBE");
                message = new LocalizableText("MESSAGE_INETGRATION_TIME_PROBE {0}", measurementUnitNames);
            }
            else
            {
                title = new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_REFLECTION");
                message = DefaultReferenceConditionProvider.GetReflectionReferenceRequest(measurementUnits, true);
            }

            IInputResponse inputResponse = InputManager.RequestAndWaitForResponse(
                new DialogRequest(Name, title, message, InputRequestScope.Local),
                UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));

            if(inputResponse.IsCancelled)
                CurrentCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// This override shows the black dialog for every listed unit, without the transmission
        /// check the condition provider performs.
        /// </summary>
        protected override void WaitForBlack(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if(InputManager == null)
                return;

            cancellationToken.ThrowIfCancellationRequested();

            // reflection only measurement units will wait for the user to open own measurement unit for black reference
            IInputResponse inputResponse = InputManager.RequestAndWaitForResponse(
                new DialogRequest(
                    Name,
                    new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                    DefaultReferenceConditionProvider.GetReflectionReferenceRequest(measurementUnits, false),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));

            if(inputResponse.IsCancelled)
                CurrentCancellationTokenSource.Cancel();
        }
    }
}
