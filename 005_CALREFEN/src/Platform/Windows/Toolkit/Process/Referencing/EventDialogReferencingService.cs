/*
 * Routes the dialogs raised during referencing through the ReferencingServiceMessageBox event
 * instead of showing them directly, and adds switches for history import, temperature polling and
 * lamp-state polling. The constructor replaces any registered DatabaseReferenceHistoryService with
 * one bound to the given path and to each (service name, unit) pair, and OnInit may then import
 * old references into it. Dialog requests and rejection warnings become MessageBoxEventArgs with a
 * WPF button and image choice, and the subscriber answers through the args.
 * AdjustSampleIntegrationTimes runs automatic integration-time determination under BusyLock with
 * manual integration forced on for the run, then restores the flag and always raises
 * AutoIntegrationTimeFinished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process.Referencing;

namespace CALREFEN.Platform.Windows.Toolkit.Process.Referencing;

public class EventDialogReferencingService : ToolkitReferencingService
{
    /// <summary>
    /// Only channel for dialogs: with no subscriber, message boxes are refused and rejection
    /// warnings are dropped. Handlers must fill the response before returning, since it is read
    /// right after Invoke.
    /// </summary>
    public event EventHandler<MessageBoxEventArgs>? ReferencingServiceMessageBox;

    public EventDialogReferencingService(string name, IEnumerable<IMeasurementUnit> measurementUnits,
        string historyBasePath) :
        base(name, measurementUnits)
    {
#pragma warning disable CS0618
        // Any earlier history service is removed first, so later lookups find the instance built
        // here for this path and these units.
        ServiceLocator.Remove(typeof(DatabaseReferenceHistoryService));
        ServiceLocator.Add(new DatabaseReferenceHistoryService(historyBasePath,
            measurementUnits.Select(x => (name, x))));
#pragma warning restore CS0618
    }

    public bool PollConfiguredTemperatures { get; set; }

    public bool PollConfiguredLampStates { get; set; }

    public bool TryImportOfOldReferences { get; set; }

    protected override bool OnInit()
    {
        // The import runs before base initialization, and the null-conditional call skips it when
        // no history service is registered.
        if (TryImportOfOldReferences)
            ServiceLocator.TryGet<DatabaseReferenceHistoryService>()?.ImportOldReferences();
        return base.OnInit();
    }

    protected override IReferenceConditionProvider GetReferenceConditionProvider()
    {
        var provider = new EventReferenceConditionProvider();
        // Re-raises the provider's message boxes with this service as sender, so subscribers see
        // one source.
        provider.ShowMessageBox += (sender, e) => ReferencingServiceMessageBox?.Invoke(this, e);
        return provider;
    }

    protected override bool AcceptReferenceMsgBox(IInputRequest inputRequest)
    {
        // Returns false without showing anything when nobody listens, the request is not a
        // DialogRequest, or it has other than one or two buttons.
        if (ReferencingServiceMessageBox == null)
            return false;

        if (inputRequest is not DialogRequest request)
            return false;

        var buttonCount = request.ButtonLabels.Length;
        if (buttonCount is not (1 or 2))
            return false;

        // Unknown styles fall back to the information icon.
        var messageBoxImage = request.Style switch
        {
            MessageDialogStyle.Critical => MessageBoxImage.Error,
            MessageDialogStyle.Warning => MessageBoxImage.Warning,
            MessageDialogStyle.Question => MessageBoxImage.Question,
            _ => MessageBoxImage.Information
        };
        // One label gives OK and two give OKCancel; the labels themselves go to PrepareButtons.
        var msgBoxButton = buttonCount == 1 ? MessageBoxButton.OK : MessageBoxButton.OKCancel;

        var args = new MessageBoxEventArgs(request.Title.Localize(), request.Message.Localize(), (int)msgBoxButton,
            (int)messageBoxImage);
        args.PrepareButtons(request.ButtonLabels);
        ReferencingServiceMessageBox?.Invoke(this, args);

        // The result is the cancelled flag that the synchronous handler left in the response.
        return args.Response.IsCancelled;
    }

    protected override void OnWillRejectReferenceMeasurement(IMeasurementUnit measurementUnit,
        ReferenceMeasurementResultBase result, ToleranceLevel oldToleranceLevel, bool showReferenceResultWarningDialogs)
    {
        // Warnings are shown only if someone listens and the caller asked for warning dialogs.
        if (ReferencingServiceMessageBox == null || !showReferenceResultWarningDialogs)
            return;

        var reason = CalrefenReferencingService.GetErrorMessage(result);
        var text = GetReferenceEventText(measurementUnit, result.MeasurementUnitName, !result.Used,
            result.ToleranceLevel, result.ReferenceMeasurementType, reason.Localize());
        // Both Invalid and Warning get the error icon, Override gets the warning icon, and all
        // other levels get the information icon.
        var imageType = result.ToleranceLevel is ToleranceLevel.Invalid or ToleranceLevel.Warning
            ? MessageBoxImage.Error
            : result.ToleranceLevel == ToleranceLevel.Override
                ? MessageBoxImage.Warning
                : MessageBoxImage.Information;
        var args = new MessageBoxEventArgs("ReferenceDisplayDialogCaption".Localize(), text.Localize(), (int)MessageBoxButton.OK, (int)imageType);
        args.PrepareButtons(null);
        ReferencingServiceMessageBox?.Invoke(this, args);
    }

    /// <summary>
    /// Determines and applies the sample measurement integration times.
    /// </summary>
    public bool AdjustSampleIntegrationTimes(string measurementUnitName, bool? sampleChannel,
        ReferencingServiceExecutionContextFlags contextFlags)
    {
        // These are declared outside the lock and try, so the finally block and the return can
        // read them.
        IList<AutoIntegrationTimeAtomicResult>? results = null;
        Exception? exception = null;
        var final = false;

        lock (BusyLock)
        {
            // An invalid or non-spectral unit returns false before any operation starts, and no
            // finished event is raised.
            if (EnsureMeasurementUnitNameValid(measurementUnitName) is not ISpectralMeasurementUnit referenceUnit)
            {
                return false;
            }

            // Saved so that the finally block restores the caller's setting whatever happens.
            var originalReferenceMeasurementUseManualIntegrationTime =
                referenceUnit.SampleMeasurementUseManualIntegrationTime;

            try
            {
                EnsureNotWorkingAndInitialized();
                StartOperation();

                referenceUnit.SampleMeasurementUseManualIntegrationTime = true;

                EnsureMeasurementUnitReady(referenceUnit);

                // The target signal is the midpoint of the warning band as a fraction, and the
                // vicinity is half its width: max 90 and min 50 give 140/200 = 0.7 with a vicinity
                // of 40/200 = 0.2, that is 0.5 to 0.9.
                var neededSignalLevel = (referenceUnit.ReferenceVerification.WarningMaxSignalLevelPercent +
                                         referenceUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                var vicinity = (referenceUnit.ReferenceVerification.WarningMaxSignalLevelPercent -
                                referenceUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;

                // A null channel gives DifferenceOrNormal and false gives Sample. True picks
                // Absorbance if supported, else Normal, else DifferenceOrNormal.
                var type = SpectralMeasurementChannelType.DifferenceOrNormal;
                if (sampleChannel.HasValue)
                {
                    if (!sampleChannel.Value)
                        type = SpectralMeasurementChannelType.Sample;
                    else
                    {
                        type = referenceUnit.SupportResultValuesFor(SpectralMeasurementChannelType.Absorbance) > 0
                            ? SpectralMeasurementChannelType.Absorbance
                            : referenceUnit.SupportResultValuesFor(SpectralMeasurementChannelType.Normal) > 0
                                ? SpectralMeasurementChannelType.Normal
                                : SpectralMeasurementChannelType.DifferenceOrNormal;
                    }
                }

                results = ExecuteIntegrationTimeDetermination(referenceUnit, neededSignalLevel, vicinity, -1, 20,
                    contextFlags, CurrentCancellationTokenSource.Token, false,
                    out final, type);

                var unitParameter = referenceUnit.GetUnitParameter().ToSpectralUnitParameter();

                // On a final result, each non-sample source takes its module's flash value as both
                // its integration time and its sample-measurement time.
                if (final)
                {
                    foreach (var spectrumSource in referenceUnit.SpectrumSources.OfType<SpectralSpectrumSource>()
                                 .Where(x => x.SpectralType != SpectralMeasurementChannelType.Sample))
                    {
                        var flashValue = spectrumSource.Module.IntegrationTimeMsWithRange!.Value;
                        var stepWidth = spectrumSource.Module.IntegrationTimeMsWithRange.StepWidth;
                        spectrumSource.IntegrationTimeMs = spectrumSource.GetIntegFlash(flashValue);
                        spectrumSource.SampleMeasurementModuleIntegrationTimeMs = spectrumSource.IntegrationTimeMs;
                        // The reference time is derived only when the unit was not in manual mode:
                        // a flash value of 100 with a factor of 2 gives 50, snapped to the
                        // module's step width.
                        if (!originalReferenceMeasurementUseManualIntegrationTime)
                        {
                            var factor =
                                unitParameter.GetSampleMeasurementIntegrationTimeFactor(spectrumSource.SpectralType);
                            flashValue = IntegrationTime.EnsureStepWidth(flashValue / factor, stepWidth);
                            spectrumSource.ReferenceMeasurementModuleIntegrationTimeMs =
                                spectrumSource.GetIntegFlash(flashValue);
                        }
                    }
                }
                else
                {
                    // When the determination is not final, the result becomes whether
                    // normalization can still be done; the collected possibilities are discarded.
                    var possibility = new List<SpectralOperationBehavior>();
                    final = referenceUnit.CheckNormalizationCanBeDone(possibility,
                        referenceUnit.RequestedCompensations, unitParameter);
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown. They travel in the finished event args, and the
                // method returns final as last assigned.
                exception = e;
            }
            finally
            {
                // The flag is restored and EndOperation runs on every path, and Results stays null
                // if the determination never returned.
                referenceUnit.SampleMeasurementUseManualIntegrationTime =
                    originalReferenceMeasurementUseManualIntegrationTime;
                EndOperation();
                InvokeAutoIntegrationTimeFinished(
                    new AutoIntegrationTimeFinishedEventArgs(measurementUnitName, exception)
                    {
                        Results = results?.ToArray(),
                    });
            }
        }

        return final;
    }

    public static string LocalizeHelper(string me) => me.Localize();

    /// <summary>
    /// Overriden to ensure that temperature polling can be skipped depending on app configuration
    /// </summary>
    public override void UpdateTemperatures()
    {
        if(PollConfiguredTemperatures)
            base.UpdateTemperatures();
    }

    /// <summary>
    /// Overriden to ensure that lamp state polling can be skipped depending on app configuration
    /// </summary>
    protected override void CheckLampStates()
    {
        if(PollConfiguredLampStates)
            base.CheckLampStates();
    }
}
