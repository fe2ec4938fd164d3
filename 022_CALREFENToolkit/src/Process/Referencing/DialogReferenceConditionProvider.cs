using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Referencing;
using CALREFEN.Referencing.Interface;

namespace CALREFEN.Toolkit.Process.Referencing
{
    using ReferenceConditionType = CALREFEN.Referencing.ReferenceConditionType;

    /// <summary>
    ///     This condition provider implementation represents reference conditions using dialog response requests. Before the
    ///     reference will be executed the ReferencingService will request dialog response for getting an user input confirming
    ///     the condition request.
    /// </summary>
    public class DialogReferenceConditionProvider : DefaultReferenceConditionProvider
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="inputRequestManager">Input request manager</param>
        public DialogReferenceConditionProvider(IInputRequestManager inputRequestManager)
        {
            // The manager is stored as given; every dialog method dereferences it unless
            // IgnoreUserRequest is set, so a null manager fails only when a dialog is actually
            // shown.
            _inputRequestManager = inputRequestManager;
        }

        /// <summary>
        ///     Input request manager which is used to show dialog responses
        /// </summary>
        protected readonly IInputRequestManager _inputRequestManager;

        /// <summary>
        ///     Timeout to use waiting for input responses of the request manager.
        ///     A value of -1 means indefinite timeout. (default is indefinite timeout)
        /// </summary>
        public TimeSpan UserInteractionTimeout { get; set; } = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference conditions "WaitForTransmisionWhite" function
        /// </summary>
        /// <param name="spectralMeasurementUnit">The measurement unit to make reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // Blocks the calling referencing thread until the operator answers, the timeout
            // elapses or the token is cancelled.
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType()
                    .Name,
                    new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION"),
                    new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}", spectralMeasurementUnit.Name),
                    InputRequestScope.Local),
                UserInteractionTimeout, cancellationToken);
            // A null response is treated as a timeout and surfaces as an ApplicationException, so
            // callers can tell it apart from an operator cancel.
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            // An operator cancel becomes OperationCanceledException so the referencing service
            // aborts the same way as for token cancellation.
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Shows one dialog listing all units instead of one dialog per unit, so the operator
        /// confirms the transmission white target once.
        /// </summary>
        protected override void WaitForTransmissionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits,
            CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION"),
                    GetTransmissionReferenceRequest(measurementUnits),
                    InputRequestScope.Local),
                UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference condition single function
        /// </summary>
        /// <param name="conditionType">Type of the condition to reference with</param>
        /// <param name="groupIndex">Index of the group which was sent this request</param>
        /// <param name="measurementUnit">The measurement unit to make reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForReferenceCondition(ReferenceConditionType conditionType,
            int groupIndex,
            IMeasurementUnit measurementUnit,
            CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            // pass to multiple function (all reference conditions are item of a list or an array - therefore the single function is just a "wrapper")
            WaitForReferenceConditionMultiple(conditionType, groupIndex, new List<IMeasurementUnit> { measurementUnit }, cancellationToken, contextFlags);
        }

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference condition multi function
        /// </summary>
        /// <param name="conditionType">Type of the condition to reference with</param>
        /// <param name="groupIndex">Index of the group which was sent this request</param>
        /// <param name="measurementUnits">A set of measurement units to make the reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForReferenceConditionMultiple(ReferenceConditionType conditionType,
            int groupIndex,
            IEnumerable<IMeasurementUnit> measurementUnits,
            CancellationToken cancellationToken,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            // IgnoreUserRequest skips the dialog entirely and the reference runs as if the
            // operator had confirmed.
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // Title and message are built from the condition type and the unit list, so one dialog
            // covers every unit of the group.
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    GetConditionRequestTitle(conditionType, measurementUnits).ToLocalizableText(),
                    GetConditionRequest(conditionType, measurementUnits),
                    InputRequestScope.Local),
                UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference conditions "WaitForReflectionWhite" function
        /// </summary>
        /// <param name="spectralMeasurementUnit">The measurement unit to make reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // The true argument selects the white variant of the reflection message; the black
            // reference passes false.
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name, new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL"),
                    GetReflectionReferenceRequest(spectralMeasurementUnit, true),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Same flow as the single-unit variant, but with one combined message for all units.
        /// </summary>
        protected override void WaitForReflectionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name, new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL"),
                    GetReflectionReferenceRequest(measurementUnits, true),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference conditions "WaitForEmission" function
        /// </summary>
        /// <param name="spectralMeasurementUnit">The measurement unit to make reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForEmission(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_REFERENCE_EMISSION_MANUAL"),
                    GetEmissionReferenceRequest(spectralMeasurementUnit),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Same flow as the single-unit emission dialog, with one combined message for all units.
        /// </summary>
        protected override void WaitForEmissionMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_REFERENCE_EMISSION_MANUAL"),
                    GetEmissionReferenceRequest(measurementUnits),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        ///     Method to be overridden by derived classes to implement the provider reference conditions "WaitForBlack" function
        /// </summary>
        /// <param name="spectralMeasurementUnit">The measurement unit to make reference with</param>
        /// <param name="cancellationToken">Cancellation token given by the calling process controller or the referencing service task</param>
        /// <param name="contextFlags">Additional informations of the calling process controller or the referencing service task</param>
        protected override void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit,
            CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // if we have transmission we will wait for the user to place the transmission measurement unit over the transmission white target
            if(spectralMeasurementUnit.SupportResultValuesFor(Common.Constants.SpectralMeasurementChannelType.Transmission) > 0 && spectralMeasurementUnit.SupportResultValuesFor(Common.Constants.SpectralMeasurementChannelType.Reflection) > 0)
            {
                // Units reporting both transmission and reflection channels get the transmission
                // white dialog instead of a black one, and no separate black dialog follows.
                WaitForTransmissionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
                return;
            }

            // reflection only measurement units will wait for the user to open own measurement unit for black reference
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                    GetReflectionReferenceRequest(spectralMeasurementUnit, false),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            // Here a timeout raises OperationCanceledException, unlike the white and emission
            // methods, so a timeout is handled like a cancel by callers.
            if(inputResponse == null)
                throw new OperationCanceledException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // if we have transmission we will wait for the user to place the transmission measurement unit over the transmission white target
            ISpectralMeasurementUnit first = measurementUnits?.FirstOrDefault();
            // Only the first unit decides the dialog; the list is assumed homogeneous. A null or
            // empty list falls through to the black dialog.
            if(first != null && first.SupportResultValuesFor(Common.Constants.SpectralMeasurementChannelType.Transmission) > 0 && first.SupportResultValuesFor(Common.Constants.SpectralMeasurementChannelType.Reflection) > 0)
            {
                WaitForTransmissionWhiteMultiple(measurementUnits, cancellationToken, contextFlags);
                return;
            }

            // reflection only measurement units will wait for the user to open own measurement unit for black reference
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                    GetReflectionReferenceRequest(measurementUnits, false),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new ApplicationException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Like the single black method, a timeout is reported as OperationCanceledException here.
        /// </summary>
        protected override void WaitForResistanceMinimum(IResistanceMeasurementUnit resistanceMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_RESISTANCE_MINIMUM"),
                    new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL {0}", resistanceMeasurementUnit.Name),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new OperationCanceledException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForResistanceMinimumMultiple(IEnumerable<IResistanceMeasurementUnit> resistanceMeasurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // A single unit reuses the single-unit dialog and its message. Count() enumerates the
            // sequence, and a null sequence throws before IgnoreUserRequest is checked.
            if(resistanceMeasurementUnits.Count() == 1)
            {
                WaitForResistanceMinimum(resistanceMeasurementUnits.First(), cancellationToken, contextFlags);
                return;
            }

            if(contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.IgnoreUserRequest))
                return;

            // Unit names are joined one per line, e.g. three units give a three-line list inside
            // the message.
            IInputResponse inputResponse = _inputRequestManager.RequestAndWaitForResponse(
                new DialogRequest(
                    GetType().Name,
                    new LocalizableText("TITLE_RESISTANCE_MINIMUM"),
                    new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL_MULTIPLE {0}", string.Join(Environment.NewLine, resistanceMeasurementUnits.Select(rmu => rmu.Name))),
                    InputRequestScope.Local), UserInteractionTimeout, cancellationToken);
            if(inputResponse == null)
                throw new OperationCanceledException(StringExtensions.ToLocalizableText("REFERENCE_CANCELED_USERINPUT_TIMEOUT"));
            if(inputResponse.IsCancelled)
                throw new OperationCanceledException();
        }

    }
}
