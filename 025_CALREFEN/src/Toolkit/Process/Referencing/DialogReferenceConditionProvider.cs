/*
 * Asks the user, through the injected input request manager, to set up white, black, dark or
 * resistance-minimum reference conditions, and blocks until the user answers. Each override checks
 * the suppression flag first, except WaitForDarkMultiple, and then builds a localizable title and
 * message. It then waits on RequestAndWaitForResponse with UserInteractionTimeout and the caller's
 * token. A null response is read as a timeout and raises an exception with the localized timeout
 * text, and a cancelled response raises OperationCanceledException. For units that report both
 * transmission and reflection channels, black requests are sent to the transmission-white prompt.
 * Static helpers build the message texts from unit names and any certificate file base names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Overrides the base provider's wait steps. Each override returns only after the user confirms
    /// a dialog or the suppression flag skips it; otherwise it throws.
    /// </summary>
    public class DialogReferenceConditionProvider : DefaultReferenceConditionProvider
    {
        /// <summary>
        /// Supplied in the constructor and stored as given. Every dialog in this class goes through
        /// it with InputRequestScope.Application.
        /// </summary>
        private readonly IInputRequestManager _inputRequestManager;

        /// <summary>
        /// Passed as the wait limit to every RequestAndWaitForResponse call. The default of -1 ms
        /// equals Timeout.InfiniteTimeSpan, the .NET value for waiting without a limit.
        /// </summary>
        public TimeSpan UserInteractionTimeout { get; set; } = TimeSpan.FromMilliseconds(-1);

        public DialogReferenceConditionProvider(IInputRequestManager inputRequestManager)
        {
            _inputRequestManager = inputRequestManager;
        }

        /// <summary>
        /// Prompts for a transmission white reference on one unit and names the unit in the
        /// message. WaitForBlack also calls this method for units with both transmission and
        /// reflection channels, so those units get this prompt for their black step.
        /// </summary>
        protected override void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            // The request is tagged with the runtime type name, so a subclass sends its own name.
            // The call blocks until a response arrives, the timeout expires or the token is
            // cancelled.
            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION"),
                new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}", spectralMeasurementUnit.Name),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            // A null response counts as an expired timeout. It surfaces as an ApplicationException
            // with localized text, which is not an OperationCanceledException.
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            // An explicit user cancel becomes a plain OperationCanceledException, with no message.
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Works like the single-unit version, except that GetTransmissionReferenceRequest builds
        /// the message from all unit names, one per line.
        /// </summary>
        protected override void WaitForTransmissionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION"),
                GetTransmissionReferenceRequest(measurementUnits),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Prompts for a reflection white reference on one unit. If the unit has maximum
        /// certificate data, the message also carries that certificate's file base name.
        /// </summary>
        protected override void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name, 
                new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL"),
                GetReflectionReferenceRequest(spectralMeasurementUnit, white: true),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Multi-unit reflection white prompt. A sequence with exactly one unit gets the
        /// single-unit message, including its certificate name.
        /// </summary>
        protected override void WaitForReflectionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_WHITE_MANUAL"),
                GetReflectionReferenceRequest(measurementUnits, white: true),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Prompts for a black reference on one unit, unless the unit reports both channel types.
        /// </summary>
        protected override void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            // Both channel counts must be positive. A unit with only reflection support falls
            // through to the black dialog. The redirect passes on the same flags, which are
            // already known not to suppress, so the transmission-white dialog is shown.
            if (spectralMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.PrimaryTransmission) > 0 &&
                spectralMeasurementUnit.SupportResultValuesFor(SpectralMeasurementChannelType.PrimaryReflection) > 0)
            {
                // If the device is a transmission/reflection reader, we'll use transmission white as black reference for both.
                WaitForTransmissionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
                return;
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                GetReflectionReferenceRequest(spectralMeasurementUnit, white: false),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            // In this method a timeout raises OperationCanceledException with the timeout text, so
            // handlers that catch cancellations also catch it.
            if (response == null)
                throw new OperationCanceledException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Multi-unit black prompt. The first unit alone decides whether the whole group is sent to
        /// the transmission-white prompt.
        /// </summary>
        protected override void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            // Example: if the first unit has both channels and the second has only reflection,
            // both get the transmission-white prompt. An empty sequence skips the redirect and
            // reaches the black dialog with an empty name list.
            var mu = measurementUnits?.FirstOrDefault();
            if (mu != null && mu.SupportResultValuesFor(SpectralMeasurementChannelType.PrimaryTransmission) > 0 &&
                mu.SupportResultValuesFor(SpectralMeasurementChannelType.PrimaryReflection) > 0)
            {
                // If the device is a transmission/reflection reader, we'll use transmission white as black reference for both.
                WaitForTransmissionWhiteMultiple(measurementUnits, cancellationToken, contextFlags);
                return;
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                GetReflectionReferenceRequest(measurementUnits, white: false),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Joins the unit names with newlines. Zero or one unit uses the single-unit message key;
        /// two or more use the _MULTIPLE key. Example: units "A" and "B" give "A", a newline, "B"
        /// under the MULTIPLE key. The sequence is enumerated twice, once to join and once to
        /// count.
        /// </summary>
        public static LocalizableText GetTransmissionReferenceRequest(IEnumerable<ISpectralMeasurementUnit> measurementUnits)
        { 
            string muNames = string.Join(Environment.NewLine,measurementUnits.Select(m => m.Name));
            if ( measurementUnits.Count() <= 1 )
                return new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}", muNames);
            else
                return new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION_MULTIPLE {0}", muNames);
        }

        /// <summary>
        /// Exactly one unit is handed to the single-unit overload, which passes the certificate
        /// name as a separate argument. Otherwise each name gets " (base)" appended when the unit
        /// is a reflection unit with certificate data for the chosen side. Example: unit "R1" with
        /// white=true and a maximum certificate named "certs/std.cal" becomes "R1 (std)".
        /// </summary>
        public static LocalizableText GetReflectionReferenceRequest(IEnumerable<ISpectralMeasurementUnit> measurementUnits, bool white)
        {
            if (measurementUnits.Count() == 1)
                return GetReflectionReferenceRequest(measurementUnits.First(), white);
            string muNames = string.Join(Environment.NewLine, measurementUnits.Select(m =>
            {
                string n = m.Name;
                IReflectionMeasurementUnit rmu;
                if ( (rmu = m as IReflectionMeasurementUnit) != null )
                {
                    // White uses the maximum certificate and black uses the minimum. Units without
                    // data keep their bare name.
                    NamedByteData data = white ? rmu.MaximumCertificateData : rmu.MinimumCertificateData;
                    if ( NamedByteData.HasData(data) )
                        n = n + " (" + Path.GetFileNameWithoutExtension(data.Name) + ")";
                }
                return n;
            }));
            return new LocalizableText(white ? "MESSAGE_REFERENCE_WHITE_MANUAL_MULTIPLE {0}" : "MESSAGE_REFERENCE_BLACK_MANUAL_MULTIPLE {0}", muNames);
        }

        /// <summary>
        /// caliBaseName stays empty unless the unit is a reflection unit with certificate data for
        /// the chosen side. The name and base name are always both passed to LocalizableText.
        /// </summary>
        public static LocalizableText GetReflectionReferenceRequest(ISpectralMeasurementUnit measurementUnit, bool white)
        {
            string caliBaseName = string.Empty;
            IReflectionMeasurementUnit rmu;
            if ((rmu = measurementUnit as IReflectionMeasurementUnit) != null)
            {
                NamedByteData data = white ? rmu.MaximumCertificateData : rmu.MinimumCertificateData;
                if ( NamedByteData.HasData(data) )
                {
                    caliBaseName = Path.GetFileNameWithoutExtension(data.Name);
                }
            }

            // Picks one of four keys, white or black, with or without the {1} placeholder. The {1}
            // form is chosen only when a certificate base name was found.
            string format;
            if (white)
                format = string.IsNullOrEmpty(caliBaseName) ?
                    "MESSAGE_REFERENCE_WHITE_MANUAL {0}" :
                    "MESSAGE_REFERENCE_WHITE_MANUAL {0}{1}";
            else
                format = string.IsNullOrEmpty(caliBaseName) ?
                "MESSAGE_REFERENCE_BLACK_MANUAL {0}" :
                "MESSAGE_REFERENCE_BLACK_MANUAL {0}{1}";
            return new LocalizableText(format, measurementUnit.Name, caliBaseName);
        }

        /// <summary>
        /// Prompts for the resistance minimum condition on one unit, naming it in the message.
        /// </summary>
        protected override void WaitForResistanceMinimum(IResistanceMeasurementUnit resistanceMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_RESISTANCE_MINIMUM"),
                new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL {0}", resistanceMeasurementUnit.Name),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            // A timeout here raises OperationCanceledException with the timeout text.
            if (response == null)
                throw new OperationCanceledException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Multi-unit resistance minimum prompt, which lists every name one per line.
        /// </summary>
        protected override void WaitForResistanceMinimumMultiple(IEnumerable<IResistanceMeasurementUnit> resistanceMeasurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Exactly one unit is handed to the single-unit method before the flag check. That
            // method checks the flag itself, so the suppression outcome is the same.
            if ( resistanceMeasurementUnits.Count() == 1 )
            {
                WaitForResistanceMinimum(resistanceMeasurementUnits.First(), cancellationToken, contextFlags);
                return;
            }

            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_RESISTANCE_MINIMUM"),
                new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL_MULTIPLE {0}", string.Join(Environment.NewLine, resistanceMeasurementUnits.Select(rmu => rmu.Name))),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new OperationCanceledException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// When dark is true, the message asks the user to make the unit dark. When it is false, it
        /// reports that the dark step is finished. Both messages use the same title.
        /// </summary>
        protected override void WaitForDark(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs))
            {
                return;    // An outside thread has already requested (the singleton) dialog, so we skip this step.
            }

            // No dialog is shown for units for which
            // IsSingleBeamReflectionWithNonSwitchableMeasuringBeam returns true.
            if (spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
                return;

            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_DARK"),
                dark ?
                    new LocalizableText("MESSAGE_REFERENCE_DARK {0}", spectralMeasurementUnit.Name) :
                    new LocalizableText("MESSAGE_REFERENCE_DARK_FINISHED {0}", spectralMeasurementUnit.Name),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            if (response == null)
                throw new OperationCanceledException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }

        protected override void WaitForDarkMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // This method does not check the suppression flag, so it always shows a dialog. The
            // caller's cancellation token ends the wait. The "dark" message lists only units
            // that need a dark prompt, while the "finished" message lists every unit. The filtered
            // sequence is lazy and is enumerated only when the message is built.
            var mus = measurementUnits.Where(mu => !mu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam());
            var response = _inputRequestManager.RequestAndWaitForResponse(new DialogRequest(GetType().Name,
                new LocalizableText("TITLE_REFERENCE_DARK"),
                dark ?
                    new LocalizableText("MESSAGE_REFERENCE_DARK_MULTIPLE {0}", string.Join(Environment.NewLine, mus.Select(rmu => rmu.Name))) :
                    new LocalizableText("MESSAGE_REFERENCE_DARK_FINISHED_MULTIPLE {0}", string.Join(Environment.NewLine, measurementUnits.Select(rmu => rmu.Name))),
                InputRequestScope.Application), UserInteractionTimeout, cancellationToken);

            // A timeout in this method raises ApplicationException, not
            // OperationCanceledException.
            if (response == null)
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            if (response.IsCancelled)
                throw new OperationCanceledException();
        }
    }
}
