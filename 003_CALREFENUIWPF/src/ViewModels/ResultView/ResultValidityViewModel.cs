/*
 * Decides whether a set of results needs a validity marker and builds the text explaining why.
 * Create first adjusts unsafe flags in place, then ORs all flags together and returns null when
 * nothing is set. Otherwise it sets IsSimulated and attaches a check result for the invalid case
 * or, failing that, the unsafe case. When that child is opened it calls back into GetTrace, which
 * walks the flagged results, their trace data and their status flags to produce one localized line
 * per reason.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.ResultView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultValidityViewModel : CALREFEN.UI.Base.ViewModelBase
    {
        /// <summary>
        /// Shared instance for simulated values. A zero double flagged only IsSimulated passes the
        /// None check, so Create returns a view model with IsSimulated true, no check result and no
        /// trace source.
        /// </summary>
        public static readonly ResultValidityViewModel Sim = Create(new DoubleResult(0d) { ResultFlags = ResultFlags.IsSimulated }, null);

        private bool _isSimulated;
        public bool IsSimulated
        {
            get => _isSimulated;
            set
            {
                if (value == _isSimulated) return;
                _isSimulated = value;
                OnPropertyChanged(nameof(IsSimulated));
            }
        }

        private ResultValidityModelCheckResultViewModel _modelCheckResult;
        public ResultValidityModelCheckResultViewModel ModelCheckResult
        {
            get => _modelCheckResult;
            set
            {
                if (value == _modelCheckResult) return;
                _modelCheckResult = value;
                OnPropertyChanged(nameof(ModelCheckResult));
            }
        }

        /// <summary>
        /// These are the results being judged. VerifyUnsafeStatus may already have changed their
        /// flags, and GetTrace reads them again later.
        /// </summary>
        private readonly List<IResult> _results;
        /// <summary>
        /// May be null, as it is for Sim. GetTrace then finds no trace data for flagged inputs.
        /// </summary>
        private readonly IResultTraceDataSource _traceDataSource;

        private ResultValidityViewModel(List<IResult> results, IResultTraceDataSource traceDataSource)
        {
            _results = results;
            _traceDataSource = traceDataSource;
        }

        /// <summary>
        /// Mutates the caller's results. For each unsafe result whose value is a Spectrum with
        /// extended info in MainStream or IndependentScan mode, it drops the EnergyOverflow unsafe
        /// status. IsUnsafe is removed from the result only when the info then no longer reports
        /// unsafe.
        /// </summary>
        private static void VerifyUnsafeStatus(List<IResult> results)
        {
            foreach (var r in results)
            {
                if(r.ResultFlags.HasFlag(ResultFlags.IsUnsafe))
                {
                    if(r.Value is Spectrum s && s.ExtendedInfo is { } info)
                    {
                        if(info.OperationBehaviour == SpectralOperationBehavior.MainStream || info.OperationBehaviour == SpectralOperationBehavior.IndependentScan)
                        {
                            info.ClearUnsafeFlag(info.OperationBehaviour, SpectralStatusFlags.EnergyOverflow);
                            if (!info.IsUnsafe)
                            {
                                r.ResultFlags &= ~ResultFlags.IsUnsafe;
                            }
                        }
                    }
                }
            }
        }

        public static ResultValidityViewModel Create(IResult result, IResultTraceDataSource traceDataSource) => result == null ? null : Create(new List<IResult> { result }, traceDataSource);

        public static ResultValidityViewModel Create(List<IResult> results, IResultTraceDataSource traceDataSource)
        {
            if (results == null) return null;

            // This must run before the flags are combined, so that a result cleared here no longer
            // counts as unsafe.
            VerifyUnsafeStatus(results);

            // Example: one result with IsSimulated and another with IsUnsafe give both bits, so
            // the view model is simulated and gets an unsafe check result. An empty list gives
            // None.
            var combinedFlag = results.Select(x => x.ResultFlags).Aggregate(ResultFlags.None, (x, a) => x | a);
            if (combinedFlag == ResultFlags.None) return null;

            var vm = new ResultValidityViewModel(results, traceDataSource);

            if (combinedFlag.HasFlag(ResultFlags.IsSimulated))
            {
                vm.IsSimulated = true;
            }

            // Invalid wins over unsafe. When both bits are present, only the invalid check result
            // is created, and GetTrace then explains only the invalid results.
            if (combinedFlag.HasFlag(ResultFlags.IsInvalid))
            {
                vm.ModelCheckResult = new ResultValidityModelCheckResultViewModel(new ModelCheckResult
                {
                    IsLocalized = true,
                    Type = ModelCheckResultType.Invalid,
                }, vm)
                {
                    Info = "ResultIsInvalid".ToLocalizableText()
                };
            }
            else if (combinedFlag.HasFlag(ResultFlags.IsUnsafe))
            {
                vm.ModelCheckResult = new ResultValidityModelCheckResultViewModel(new ModelCheckResult
                {
                    IsLocalized = true,
                    Type = ModelCheckResultType.Unsafe,
                }, vm)
                {
                    Info = "ResultIsUnsafe".ToLocalizableText()
                };
            }

            return vm;
        }


        /// <summary>
        /// Reads ModelCheckResult.Type, so it needs the check result that Create sets only when an
        /// invalid or unsafe bit is present. Each matching result may add a line for its own
        /// calculation reason. It then adds either a line for flagged inputs, followed by their
        /// traced causes, or a line with reasons read from its value.
        /// </summary>
        public LazyLocalizationString GetTrace()
        {
            var reasons = new List<LocalizableText>();

            var isInvalid = ModelCheckResult.Type == ModelCheckResultType.Invalid;
            var invalidOrUnsafeFlag = isInvalid ? ResultFlags.IsInvalid : ResultFlags.IsUnsafe;

            // Only results carrying the chosen bit are explained; with an invalid check result,
            // merely unsafe results are skipped.
            foreach (var root in _results.Where(x => x.ResultFlags.HasFlag(invalidOrUnsafeFlag)))
            {
                // Relies on enum order: reasons below FirstNetworkError count as calculation
                // reasons and are described directly.
                if (root.InvalidOrUnsafeReason != InvalidOrUnsafeReasonFromCalculation.None && root.InvalidOrUnsafeReason < InvalidOrUnsafeReasonFromCalculation.FirstNetworkError)
                    reasons.Add(new LocalizableText("The displayed result '{0}' is flagged as '{1}' from the calculation that produced it because: '{2}'",
                        root.Info.GetLocalizableQualifiedName(" / ").LocalizedValue,
                        (root.InvalidOrUnsafeReason.IsInvalidReason() ? "ResultIsInvalid" : "ResultIsUnsafe").ToLocalizableText(),
                        root.InvalidOrUnsafeReason.ToDescription().ToLocalizableText()));

                if (root.ResultFlags.HasFlag(isInvalid ? ResultFlags.HasInvalidInputs : ResultFlags.HasUnsafeInputs))
                {
                    reasons.Add(new LocalizableText("The displayed result '{0}' is flagged as '{1}' because one or more of it's direct or indirect inputs are flagged as '{1}'.",
                        root.Info.GetLocalizableQualifiedName(" / ").LocalizedValue, (isInvalid ? "ResultIsInvalid" : "ResultIsUnsafe").ToLocalizableText()));

                    // Without a trace source, or when no trace data comes back, only the inputs
                    // line is added for this result.
                    var traceData = _traceDataSource?.GetResultTraceData(root);

                    // Trace roots are kept when either bit is set, whichever check is shown.
                    // Intermediates are kept when they carry any calculation reason.
                    var rootReasons = traceData?.RootResults.Where(x => x.ResultFlags.HasFlag(ResultFlags.IsInvalid) || x.ResultFlags.HasFlag(ResultFlags.IsUnsafe)).ToList();
                    var intermediateReasons = traceData?.IntermediateResults.Where(x => x.InvalidOrUnsafeReason != InvalidOrUnsafeReasonFromCalculation.None).ToList();

                    if ((rootReasons != null && rootReasons.Any()) || (intermediateReasons != null && intermediateReasons.Any()))
                    {
                        if(rootReasons != null)
                        {
                            foreach (var rootResult in rootReasons)
                            {
                                reasons.Add(new LocalizableText("The root result '{0}' is flagged as '{1}' because: '{2}'",
                                    rootResult.Info.GetLocalizableQualifiedName(" / ").LocalizedValue,
                                    (rootResult.ResultFlags.HasFlag(ResultFlags.IsInvalid) ? "ResultIsInvalid" : "ResultIsUnsafe").ToLocalizableText(),
                                    GetReasonsFromRootResult(rootResult)));
                            }
                        }

                        if (intermediateReasons != null)
                        {
                            foreach (var intermediateResult in intermediateReasons)
                            {
                                reasons.Add(new LocalizableText("The intermediate result '{0}' is flagged as '{1}' from the calculation that produced it because: '{2}'",
                                    intermediateResult.Info.GetLocalizableQualifiedName(" / ").LocalizedValue,
                                    (intermediateResult.InvalidOrUnsafeReason.IsInvalidReason() ? "ResultIsInvalid" : "ResultIsUnsafe").ToLocalizableText(),
                                    intermediateResult.InvalidOrUnsafeReason.ToDescription().ToLocalizableText()));
                            }
                        }
                    }
                }
                else if(root.InvalidOrUnsafeReason == InvalidOrUnsafeReasonFromCalculation.None || root.InvalidOrUnsafeReason > InvalidOrUnsafeReasonFromCalculation.FirstNetworkError)
                {
                    // Reached only for results without flagged inputs whose reason is None or
                    // after FirstNetworkError. The cause is then derived from the result's value.
                    reasons.Add(new LocalizableText("The displayed result '{0}' is flagged as '{1}' because: '{2}'",
                        root.Info.GetLocalizableQualifiedName(" / ").LocalizedValue,
                        (isInvalid ? "ResultIsInvalid" : "ResultIsUnsafe").ToLocalizableText(), 
                        GetReasonsFromRootResult(root)));
                }
            }

            return reasons.JoinToLocalizableText(Environment.NewLine);
        }

        /// <summary>
        /// Picks a reason source by type. A spectrum uses its own status flags; an array uses its
        /// first invalid spectrum, else its first unsafe one; a double result maps its calculation
        /// reason to resistance flags. Anything else gives Unknown.
        /// </summary>
        private static LocalizableText GetReasonsFromRootResult(IResult result)
        {
            if (result is ISpectrumResult spectrumResult)
            {
                return GetReasonsFromSpectrumFlags(spectrumResult.Value);
            }

            if (result is ISpectrumArrayResult arrayResult)
            {
                if (arrayResult.Value.FirstOrDefault(x => x?.ExtendedInfo?.IsInvalid ?? false) is { } invalidSpectrum)
                    return GetReasonsFromSpectrumFlags(invalidSpectrum);

                if (arrayResult.Value.FirstOrDefault(x => x?.ExtendedInfo?.IsUnsafe ?? false) is { } unsafeSpectrum)
                    return GetReasonsFromSpectrumFlags(unsafeSpectrum);
            }

            if (result is IDoubleResult doubleResult)
            {
                return GetReasonsFromResistanceFlags(doubleResult.InvalidOrUnsafeReason.ToResistanceStatusFlags());
            }

            return "Unknown".ToLocalizableText();
        }

        private static LocalizableText GetReasonsFromSpectrumFlags(Spectrum spectrum) => spectrum.ExtendedInfo?.GetReasonsFromSpectrumFlags() ?? "Unknown".ToLocalizableText();

        /// <summary>
        /// Lists every named flag value that includes the Invalid bit, is not Invalid itself, and
        /// has all its bits set in flags. Only when none match are Unsafe-based values checked the
        /// same way, so invalid causes hide unsafe ones.
        /// </summary>
        private static LocalizableText GetReasonsFromResistanceFlags(ResistanceStatusFlags flags)
        {
            var result = typeof(ResistanceStatusFlags).GetEnumValues().Cast<ResistanceStatusFlags>()
                .Where(x => x.HasFlag(ResistanceStatusFlags.Invalid) && x != ResistanceStatusFlags.Invalid).Where(x => (flags & x) == x)
                .Select(flag => flag.ToLocalizableText()).ToList();

            if (!result.Any())
            {
                result.AddRange(typeof(ResistanceStatusFlags).GetEnumValues().Cast<ResistanceStatusFlags>()
                    .Where(x => x.HasFlag(ResistanceStatusFlags.Unsafe) && x != ResistanceStatusFlags.Unsafe).Where(x => (flags & x) == x)
                    .Select(flag => flag.ToLocalizableText()));
            }

            return result.Any() ? result.JoinToLocalizableText(Environment.NewLine) : "Unknown".ToLocalizableText();
        }
    }
}
