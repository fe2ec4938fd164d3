/*
 * Holds the editable state of a spectral evaluation: a source spectrum, a wavelength window, a
 * smoothing kernel size and four limits (upper and lower error and warning), each with an enabled
 * flag, an offset and two bending values. ReadEvaluationDescription loads these from a
 * SpectralEvaluationDescription and turns its stored offsets and bendings back into the values
 * shown here. UpdateEvaluationDescription writes them out again in the stored form. Most setters
 * raise PropertyChanged, then Modified, then call UpdatePreview, which builds a fresh description
 * from the current state and shows its nominal and limit curves in Preview. While
 * SyncUpperAndLowerLimits is on, each upper setter forwards its value to the matching lower one
 * and the other way round.
 */
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Controls;
using CALREFEN.UI.WPF.ViewModels.Result;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CALREFEN.UI.WPF.Base
{
    using Math = System.Math;

    public class ManipulateSpectralEvaluationViewModel : StepsItemViewModel
    {
        /// <summary>
        /// Starts on, but ReadEvaluationDescription replaces it with whether all eight upper/lower
        /// pairs are equal. That call runs in the constructor, so this initial value never reaches
        /// the user.
        /// </summary>
        private bool _syncUpperAndLowerLimits = true;
        private bool _upperErrorEnabled = true,
                     _lowerErrorEnabled = true,
                     _upperWarningEnabled = true,
                     _lowerWarningEnabled = true;

        /// <summary>
        /// Offsets are kept at zero or above, and each warning offset stays at most the error
        /// offset on the same side. The defaults 25 and 10 already meet both rules.
        /// </summary>
        private double _upperErrorOffset = 25,
                       _lowerErrorOffset = 25,
                       _upperWarningOffset = 10,
                       _lowerWarningOffset = 10;

        /// <summary>
        /// Bending values stay within 0 to 1, and each warning bending stays at most its matching
        /// error bending. Bending0 is stored halved, so the default 0.2 is written out as 0.1.
        /// </summary>
        private double _upperErrorBending0 = .2,
                       _upperWarningBending0 = .2,
                       _lowerErrorBending0 = .2,
                       _lowerWarningBending0 = .2;
        /// <summary>
        /// Bending1 is stored multiplied by four times its offset, so with these zero defaults the
        /// stored value is 0 whatever the offset.
        /// </summary>
        private double _upperErrorBending1 = 0,
                       _upperWarningBending1 = 0,
                       _lowerErrorBending1 = 0,
                       _lowerWarningBending1 = 0;

        #region Evaluation Settings

        private Spectrum _spectrum;
        /// <summary>
        /// Replacing the spectrum resets both wavelength bounds to follow the new spectrum's range,
        /// rebuilds MetaInfo and refreshes the preview. Assigning the same instance does nothing at
        /// all.
        /// </summary>
        public Spectrum Spectrum
        {
            get { return _spectrum; }
            set
            {
                if (value == _spectrum) return;
                _spectrum = value;
                OnPropertyChanged(nameof(Spectrum));
                InvokeModified();

                // The handler is detached while the text box is re-read, so a change event from
                // that read can't raise a second Modified and preview rebuild. It is attached
                // again right after.
                MinWaveLength.ValueChanged -= OnWaveLengthValueChanged;
                MinWaveLength.NullOrEmptyValue = DefaultMinWaveLength;
                MinWaveLength.DisplayNullOrEmptyValue = Spectrum != null;
                // Clearing the stored bound makes the getter fall back to the new spectrum's own
                // minimum, so a bound chosen for the previous spectrum is not carried over.
                _minWaveLength = null;
                MinWaveLength.ReadValue();
                MinWaveLength.ValueChanged += OnWaveLengthValueChanged;

                MaxWaveLength.ValueChanged -= OnWaveLengthValueChanged;
                MaxWaveLength.NullOrEmptyValue = DefaultMaxWaveLength;
                MaxWaveLength.DisplayNullOrEmptyValue = Spectrum != null;
                _maxWaveLength = null;
                MaxWaveLength.ReadValue();
                MaxWaveLength.ValueChanged += OnWaveLengthValueChanged;

                // A spectrum with extended info gets a logging-type check result whose Details
                // show that info as a tree. Without a spectrum, or without its info, MetaInfo
                // becomes null. ReadEvaluationDescription builds it the same way.
                MetaInfo = _spectrum?.ExtendedInfo != null ? new ModelCheckResultViewModel(ModelCheckResult.Create(null, null, true, ModelCheckResultType.Logging, null), null)
                {
                    Details = new SpectrumInformationTreeViewModel(_spectrum.ExtendedInfo)
                } : null;
                OnPropertyChanged(nameof(MetaInfo));

                UpdatePreview();
            }
        }

        public ModelCheckResultViewModel MetaInfo { get; private set; }

        /// <summary>
        /// Replaced by UpdatePreview on every refresh with a newly built description, so it soon
        /// stops being the object passed to the constructor. CanReset reads whichever description
        /// is current.
        /// </summary>
        public SpectralEvaluationDescription EvaluationDescription { get; private set; }

        #endregion Evaluation Settings

        #region Preview

        public SpectrumChartViewModelExt Preview { get; }

        /// <summary>
        /// Rebuilds EvaluationDescription from the current state and shows it. With no spectrum, an
        /// empty default description is used and the limit curves are cleared, because nothing can
        /// be evaluated.
        /// </summary>
        private void UpdatePreview()
        {
            if (Spectrum == null)
            {
                EvaluationDescription = new SpectralEvaluationDescription();
                Preview.Limits.Source = null;
            }
            else
            {
                // A new description is built rather than written into the existing one, so a
                // description handed out earlier is not changed by later edits.
                EvaluationDescription = CreateSpectralEvaluationDescription();

                Preview.CurrentSpectraSource = _spectrum;

                if (string.IsNullOrEmpty(Preview.YLabel?.ToString()))
                {
                    Preview.YLabel = new CALREFEN.Babel.LazyLocalizationString(" ");
                }

                // Any graph named CurrentSpectrum is hidden again on every refresh, after
                // CurrentSpectraSource has been set to the spectrum.
                foreach (GraphViewModel item in Preview.Graphs.Where(x => x.Name == "CurrentSpectrum"))
                    item.IsVisible = false;

                // Each curve comes from the matching spectrum of the rebuilt description; a null
                // spectrum there yields a null curve.
                Preview.Limits.Source = new Limits
                {
                    Nominal = ToLimitCurve(EvaluationDescription.NominalValue),
                    UpperError = ToLimitCurve(EvaluationDescription.MaxErrorValue),
                    LowerError = ToLimitCurve(EvaluationDescription.MinErrorValue),
                    UpperWarning = ToLimitCurve(EvaluationDescription.MaxWarningValue),
                    LowerWarning = ToLimitCurve(EvaluationDescription.MinWarningValue)
                };

                // force update of the graph collection
                Preview.Graphs = new System.Collections.ObjectModel.ObservableCollection<GraphViewModel>(Preview.Graphs);
            }
        }

        /// <summary>
        /// Pairs the first data row of a spectrum with the first line of its wavelength array,
        /// point by point, so that line must have at least as many entries as the row. Example:
        /// wavelengths 400, 410 and values 5, 7 give points (400, 5) and (410, 7). Returns null for
        /// a null spectrum.
        /// </summary>
        private static IEnumerable<NullablePoint> ToLimitCurve(Spectrum spectrum)
        {
            if (spectrum == null)
                return null;

            var limitValues = spectrum.Data[0];
            var limitWL = spectrum.WavelengthArray.GetLine(0);
            List<NullablePoint> collection = new List<NullablePoint>(limitValues.Length);

            for (int i = 0; i < limitValues.Length; ++i)
                collection.Add(new NullablePoint(limitWL[i], limitValues[i]));

            return collection;
        }

        #endregion Preview

        #region Wave Length Settings

        private double? _minWaveLength;
        public DoubleTextBoxViewModel MinWaveLength { get; private set; }
        /// <summary>
        /// NaN while no spectrum is loaded. The wavelength text boxes display this default only
        /// when a spectrum exists.
        /// </summary>
        public double DefaultMinWaveLength => Spectrum != null ? Spectrum.MinWavelength : double.NaN;

        /// <summary>
        /// Falls back to the default when nothing is stored, then clamps into the spectrum's range.
        /// Example: range 380 to 780 with a stored 300 reads as 380, and a stored null reads as the
        /// default. With no spectrum both bounds are NaN, and so is the result, since Math.Max and
        /// Math.Min return NaN for a NaN argument.
        /// </summary>
        private double GetWaveLength(double? waveLength, double defaultValue)
        {
            return Math.Min(DefaultMaxWaveLength, Math.Max(DefaultMinWaveLength, waveLength ?? defaultValue));
        }
        /// <summary>
        /// A NaN entry clears the stored bound to null, which later reads back as the spectrum
        /// default. Any other value is clamped into the range before storing, so 900 against a
        /// maximum of 780 stores 780.
        /// </summary>
        private void SetWaveLength(out double? waveLength, double value)
        {
            waveLength = !double.IsNaN(value) ? Math.Min(DefaultMaxWaveLength, Math.Max(DefaultMinWaveLength, value)) : null;
        }

        private double? _maxWaveLength;
        public DoubleTextBoxViewModel MaxWaveLength { get; private set; }
        public double DefaultMaxWaveLength => Spectrum != null ? Spectrum.MaxWavelength : double.NaN;

        #endregion Wave Length Settings

        #region Nominal Curve Settings

        private double _smoothing;
        /// <summary>
        /// Any value is accepted here. It is rounded to a whole kernel size only when
        /// UpdateEvaluationDescription writes it, and the same value goes to the nominal curve and
        /// all four limits.
        /// </summary>
        public double Smoothing
        {
            get { return _smoothing; }
            set
            {
                if (value == _smoothing) return;
                _smoothing = value;
                OnPropertyChanged(nameof(Smoothing));
                InvokeModified();
                UpdatePreview();
            }
        }

        #endregion Nominal Curve Settings

        #region Error > Framework

        /// <summary>
        /// Turning sync on copies every upper value to its lower counterpart, with the upper side
        /// winning. Modified is raised once per value that actually changed, and the preview is
        /// refreshed once at the end. Turning sync off changes nothing else, and the flag itself
        /// raises no Modified.
        /// </summary>
        public bool SyncUpperAndLowerLimits
        {
            get { return _syncUpperAndLowerLimits; }
            set
            {
                if (value == _syncUpperAndLowerLimits) return;
                _syncUpperAndLowerLimits = value;
                OnPropertyChanged(nameof(SyncUpperAndLowerLimits));

                if (SyncUpperAndLowerLimits)
                {
                    // Fields are written directly rather than through the lower setters, which
                    // would each refresh the preview and mirror back. The upper values already
                    // meet the range and warning-within-error rules, so the copies do as well.
                    if (_lowerErrorEnabled != _upperErrorEnabled)
                    {
                        _lowerErrorEnabled = _upperErrorEnabled;
                        OnPropertyChanged(nameof(LowerErrorEnabled));
                        InvokeModified();
                    }

                    if (_lowerWarningEnabled != _upperWarningEnabled)
                    {
                        _lowerWarningEnabled = _upperWarningEnabled;
                        OnPropertyChanged(nameof(LowerWarningEnabled));
                        InvokeModified();
                    }

                    if (_lowerErrorOffset != _upperErrorOffset)
                    {
                        _lowerErrorOffset = _upperErrorOffset;
                        OnPropertyChanged(nameof(LowerErrorOffset));
                        InvokeModified();
                    }

                    if (_lowerWarningOffset != _upperWarningOffset)
                    {
                        _lowerWarningOffset = _upperWarningOffset;
                        OnPropertyChanged(nameof(LowerWarningOffset));
                        InvokeModified();
                    }

                    if (_lowerErrorBending0 != _upperErrorBending0)
                    {
                        _lowerErrorBending0 = _upperErrorBending0;
                        OnPropertyChanged(nameof(LowerErrorBending0));
                        InvokeModified();
                    }

                    if (_lowerErrorBending1 != _upperErrorBending1)
                    {
                        _lowerErrorBending1 = _upperErrorBending1;
                        OnPropertyChanged(nameof(LowerErrorBending1));
                        InvokeModified();
                    }
                    
                    if (_lowerWarningBending0 != _upperWarningBending0)
                    {
                        _lowerWarningBending0 = _upperWarningBending0;
                        OnPropertyChanged(nameof(LowerWarningBending0));
                        InvokeModified();
                    }

                    if (_lowerWarningBending1 != _upperWarningBending1)
                    {
                        _lowerWarningBending1 = _upperWarningBending1;
                        OnPropertyChanged(nameof(LowerWarningBending1));
                        InvokeModified();
                    }

                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// With sync on, the lower setter receives the same value. Its own mirror back to this
        /// setter stops at the equality check, so the pair settles after one round, with one
        /// preview refresh per side.
        /// </summary>
        public bool UpperErrorEnabled
        {
            get { return _upperErrorEnabled; }
            set
            {
                if (value == _upperErrorEnabled) return;
                _upperErrorEnabled = value;
                OnPropertyChanged(nameof(UpperErrorEnabled));
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerErrorEnabled = UpperErrorEnabled;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperErrorEnabled: while sync is on, a lower edit drives the upper
        /// flag the same way.
        /// </summary>
        public bool LowerErrorEnabled
        {
            get { return _lowerErrorEnabled; }
            set
            {
                if (value == _lowerErrorEnabled) return;
                _lowerErrorEnabled = value;
                OnPropertyChanged(nameof(LowerErrorEnabled));
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperErrorEnabled = LowerErrorEnabled;
                }
            }
        }

        /// <summary>
        /// Same pattern as UpperErrorEnabled for the warning limit; the mirrored call to the lower
        /// setter ends at its equality check.
        /// </summary>
        public bool UpperWarningEnabled
        {
            get { return _upperWarningEnabled; }
            set
            {
                if (value == _upperWarningEnabled) return;
                _upperWarningEnabled = value;
                OnPropertyChanged(nameof(UpperWarningEnabled));
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerWarningEnabled = UpperWarningEnabled;
                }
            }
        }

        public bool LowerWarningEnabled
        {
            get { return _lowerWarningEnabled; }
            set
            {
                if (value == _lowerWarningEnabled) return;
                _lowerWarningEnabled = value;
                OnPropertyChanged(nameof(LowerWarningEnabled));
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperWarningEnabled = LowerWarningEnabled;
                }
            }
        }

        #endregion Error > Framework

        #region Error > Offset

        /// <summary>
        /// Negative input becomes 0. The second equality check catches input that clamps to the
        /// current value, such as -5 when the offset is already 0, so no change is reported.
        /// Lowering the error offset drags the warning offset down with it: error 25 and warning
        /// 10, then error set to 5, leaves both at 5.
        /// </summary>
        public double UpperErrorOffset
        {
            get { return _upperErrorOffset; }
            set
            {
                if (value == _upperErrorOffset) return;
                var newValue = Math.Max(0, value);
                if (newValue == _upperErrorOffset) return;
                _upperErrorOffset = newValue;
                OnPropertyChanged(nameof(UpperErrorOffset));

                // since the warning offset mustn't be larger than its corresponding error margin
                var optimWarningValue = Math.Min(_upperWarningOffset, _upperErrorOffset);
                if (optimWarningValue != _upperWarningOffset)
                {
                    _upperWarningOffset = optimWarningValue;
                    OnPropertyChanged(nameof(UpperWarningOffset));
                }
                InvokeModified();

                UpdatePreview();

                // With sync on, the lower setter repeats the clamp and the drag on its own side,
                // so a synced edit to 5 also pulls the lower warning offset down to 5.
                if (SyncUpperAndLowerLimits)
                {
                    LowerErrorOffset = UpperErrorOffset;
                }
            }
        }

        /// <summary>
        /// Same rules as UpperErrorOffset on the lower side. The value here is positive, and
        /// UpdateEvaluationDescription stores its negation.
        /// </summary>
        public double LowerErrorOffset
        {
            get { return _lowerErrorOffset; }
            set
            {
                if (value == _lowerErrorOffset) return;
                var newValue = Math.Max(0, value);
                if (newValue == _lowerErrorOffset) return;
                _lowerErrorOffset = newValue;
                OnPropertyChanged(nameof(LowerErrorOffset));

                // since the warning offset mustn't be larger than its corresponding error margin
                var optimWarningValue = Math.Min(_lowerWarningOffset, _lowerErrorOffset);
                if (optimWarningValue != _lowerWarningOffset)
                {
                    _lowerWarningOffset = optimWarningValue;
                    OnPropertyChanged(nameof(LowerWarningOffset));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperErrorOffset = LowerErrorOffset;
                }
            }
        }

        #endregion Error > Offset

        #region Warning > Offset

        /// <summary>
        /// Raising the warning offset above the error offset pushes the error offset up to match:
        /// error 25, then warning set to 30, leaves both at 30. The error setter is bypassed, so
        /// its sync forwarding doesn't run here; the lower warning setter called below raises the
        /// lower error offset itself.
        /// </summary>
        public double UpperWarningOffset
        {
            get { return _upperWarningOffset; }
            set
            {
                if (value == _upperWarningOffset) return;
                var newValue = Math.Max(0, value);
                if (newValue == _upperWarningOffset) return;
                _upperWarningOffset = newValue;
                OnPropertyChanged(nameof(UpperWarningOffset));

                // since the warning offset mustn't be larger than its corresponding error margin
                var optimErrorValue = Math.Max(_upperWarningOffset, _upperErrorOffset);
                if (optimErrorValue != _upperErrorOffset)
                {
                    _upperErrorOffset = optimErrorValue;
                    OnPropertyChanged(nameof(UpperErrorOffset));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerWarningOffset = UpperWarningOffset;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperWarningOffset: a warning offset above the lower error offset
        /// lifts that error offset to match.
        /// </summary>
        public double LowerWarningOffset
        {
            get { return _lowerWarningOffset; }
            set
            {
                if (value == _lowerWarningOffset) return;
                var newValue = Math.Max(0, value);
                if (newValue == _lowerWarningOffset) return;
                _lowerWarningOffset = newValue;
                OnPropertyChanged(nameof(LowerWarningOffset));

                // since the warning offset mustn't be larger than its corresponding error margin
                var optimErrorValue = Math.Max(_lowerWarningOffset, _lowerErrorOffset);
                if (optimErrorValue != _lowerErrorOffset)
                {
                    _lowerErrorOffset = optimErrorValue;
                    OnPropertyChanged(nameof(LowerErrorOffset));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperWarningOffset = LowerWarningOffset;
                }
            }
        }

        #endregion Warning > Offset

        #region Error > Bending

        /// <summary>
        /// Input is clamped to the range 0 to 1, so 1.4 becomes 1 and -0.1 becomes 0. Lowering the
        /// error bending pulls the matching warning bending down to at most the new value, as with
        /// offsets.
        /// </summary>
        public double UpperErrorBending0
        {
            get { return _upperErrorBending0; }
            set
            {
                if (value == _upperErrorBending0) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _upperErrorBending0) return;
                _upperErrorBending0 = newValue;
                OnPropertyChanged(nameof(UpperErrorBending0));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimWarningValue = Math.Min(_upperWarningBending0, _upperErrorBending0);
                if (optimWarningValue != _upperWarningBending0)
                {
                    _upperWarningBending0 = optimWarningValue;
                    OnPropertyChanged(nameof(UpperWarningBending0));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerErrorBending0 = UpperErrorBending0;
                }
            }
        }
        
        /// <summary>
        /// Same clamping and warning-within-error rule as UpperErrorBending0, for the second
        /// bending value. This one is stored scaled by the offset, so while the offset is 0 it
        /// leaves the stored form at 0.
        /// </summary>
        public double UpperErrorBending1
        {
            get { return _upperErrorBending1; }
            set
            {
                if (value == _upperErrorBending1) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _upperErrorBending1) return;
                _upperErrorBending1 = newValue;
                OnPropertyChanged(nameof(UpperErrorBending1));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimWarningValue = Math.Min(_upperWarningBending1, _upperErrorBending1);
                if (optimWarningValue != _upperWarningBending1)
                {
                    _upperWarningBending1 = optimWarningValue;
                    OnPropertyChanged(nameof(UpperWarningBending1));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerErrorBending1 = UpperErrorBending1;
                }
            }
        }

        #endregion Error > Bending

        #region Warning > Bending

        /// <summary>
        /// Raising the warning bending above the error bending lifts the error bending to match.
        /// For example, error 0.2 and warning set to 0.5 leaves both at 0.5.
        /// </summary>
        public double UpperWarningBending0
        {
            get { return _upperWarningBending0; }
            set
            {
                if (value == _upperWarningBending0) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _upperWarningBending0) return;
                _upperWarningBending0 = newValue;
                OnPropertyChanged(nameof(UpperWarningBending0));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimErrorValue = Math.Max(_upperWarningBending0, _upperErrorBending0);
                if (optimErrorValue != _upperErrorBending0)
                {
                    _upperErrorBending0 = optimErrorValue;
                    OnPropertyChanged(nameof(UpperErrorBending0));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerWarningBending0 = UpperWarningBending0;
                }
            }
        }

        /// <summary>
        /// Same rule as UpperWarningBending0 for the second bending value; its stored form also
        /// scales with the upper warning offset.
        /// </summary>
        public double UpperWarningBending1
        {
            get { return _upperWarningBending1; }
            set
            {
                if (value == _upperWarningBending1) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _upperWarningBending1) return;
                _upperWarningBending1 = newValue;
                OnPropertyChanged(nameof(UpperWarningBending1));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimErrorValue = Math.Max(_upperWarningBending1, _upperErrorBending1);
                if (optimErrorValue != _upperErrorBending1)
                {
                    _upperErrorBending1 = optimErrorValue;
                    OnPropertyChanged(nameof(UpperErrorBending1));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    LowerWarningBending1 = UpperWarningBending1;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperErrorBending0. With sync on it forwards to the upper setter,
        /// which finds the same value and stops.
        /// </summary>
        public double LowerErrorBending0
        {
            get { return _lowerErrorBending0; }
            set
            {
                if (value == _lowerErrorBending0) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _lowerErrorBending0) return;
                _lowerErrorBending0 = newValue;
                OnPropertyChanged(nameof(LowerErrorBending0));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimWarningValue = Math.Min(_lowerWarningBending0, _lowerErrorBending0);
                if (optimWarningValue != _lowerWarningBending0)
                {
                    _lowerWarningBending0 = optimWarningValue;
                    OnPropertyChanged(nameof(LowerWarningBending0));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperErrorBending0 = LowerErrorBending0;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperErrorBending1, with the same clamp and pull-down of the lower
        /// warning bending.
        /// </summary>
        public double LowerErrorBending1
        {
            get { return _lowerErrorBending1; }
            set
            {
                if (value == _lowerErrorBending1) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _lowerErrorBending1) return;
                _lowerErrorBending1 = newValue;
                OnPropertyChanged(nameof(LowerErrorBending1));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimWarningValue = Math.Min(_lowerWarningBending1, _lowerErrorBending1);
                if (optimWarningValue != _lowerWarningBending1)
                {
                    _lowerWarningBending1 = optimWarningValue;
                    OnPropertyChanged(nameof(LowerWarningBending1));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperErrorBending1 = LowerErrorBending1;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperWarningBending0: raising it above the lower error bending
        /// lifts that error bending.
        /// </summary>
        public double LowerWarningBending0
        {
            get { return _lowerWarningBending0; }
            set
            {
                if (value == _lowerWarningBending0) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _lowerWarningBending0) return;
                _lowerWarningBending0 = newValue;
                OnPropertyChanged(nameof(LowerWarningBending0));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimErrorValue = Math.Max(_lowerWarningBending0, _lowerErrorBending0);
                if (optimErrorValue != _lowerErrorBending0)
                {
                    _lowerErrorBending0 = optimErrorValue;
                    OnPropertyChanged(nameof(LowerErrorBending0));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperWarningBending0 = LowerWarningBending0;
                }
            }
        }

        /// <summary>
        /// Lower counterpart of UpperWarningBending1, with the same clamp and lift of the lower
        /// error bending.
        /// </summary>
        public double LowerWarningBending1
        {
            get { return _lowerWarningBending1; }
            set
            {
                if (value == _lowerWarningBending1) return;
                var newValue = Math.Max(0, Math.Min(1, value));
                if (newValue == _lowerWarningBending1) return;
                _lowerWarningBending1 = newValue;
                OnPropertyChanged(nameof(LowerWarningBending1));

                // since the warning bending mustn't be larger than its corresponding error bending
                var optimErrorValue = Math.Max(_lowerWarningBending1, _lowerErrorBending1);
                if (optimErrorValue != _lowerErrorBending1)
                {
                    _lowerErrorBending1 = optimErrorValue;
                    OnPropertyChanged(nameof(LowerErrorBending1));
                }
                InvokeModified();

                UpdatePreview();

                if (SyncUpperAndLowerLimits)
                {
                    UpperWarningBending1 = LowerWarningBending1;
                }
            }
        }

        #endregion Warning > Bending

        /// <summary>
        /// Enabled through CanReset, so it is offered only while the current EvaluationDescription
        /// reports IsDefault as false.
        /// </summary>
        public RelayCommand ResetCommand { get; private set; }

        /// <summary>
        /// Clears the spectrum through its setter before reading, because ReadEvaluationDescription
        /// only ever sets the spectrum and never clears it. The explicit default description
        /// matters when no spectrum is loaded, since the Spectrum setter then returns early without
        /// refreshing. Modified is raised at the end because the read itself raises none.
        /// </summary>
        public void Reset()
        {
            EvaluationDescription = new SpectralEvaluationDescription();
            Spectrum = null;

            ReadEvaluationDescription();
            InvokeModified();
        }

        /// <summary>
        /// Reads the description UpdatePreview last built, so it follows edits made since the view
        /// model was created.
        /// </summary>
        private bool CanReset()
        {
            return !EvaluationDescription.IsDefault;
        }

        /// <summary>
        /// Raised by the setters and by the wavelength handler after a change.
        /// ReadEvaluationDescription raises none, so loading a description alone doesn't mark the
        /// step as modified.
        /// </summary>
        public event EventHandler Modified;
        private void InvokeModified()
        {
            Modified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A null description is replaced by a default one. Spectrum is still null while the text
        /// boxes are built, so they start with NaN defaults and no default display;
        /// ReadEvaluationDescription then loads the spectrum and sets both.
        /// </summary>
        public ManipulateSpectralEvaluationViewModel(SpectralEvaluationDescription evaluationDescription)
        {
            EvaluationDescription = evaluationDescription ?? new SpectralEvaluationDescription();

            MinWaveLength = new DoubleTextBoxViewModel(() => GetWaveLength(_minWaveLength, DefaultMinWaveLength),
                v => SetWaveLength(out _minWaveLength, v), DefaultMinWaveLength, Spectrum != null, NumberStyles.Any);
            MinWaveLength.ValueChanged += OnWaveLengthValueChanged;
            MaxWaveLength = new DoubleTextBoxViewModel(() => GetWaveLength(_maxWaveLength, DefaultMaxWaveLength),
                v => SetWaveLength(out _maxWaveLength, v), DefaultMaxWaveLength, Spectrum != null, NumberStyles.Any);
            MaxWaveLength.ValueChanged += OnWaveLengthValueChanged;

            // Axis ranges are manual, so the x range stays 380 to 780 and the y range 0 to 100
            // whatever spectrum is loaded.
            Preview = new SpectrumChartViewModelExt
            {
                AutoTitleEnabled = false,
                XAxisScale = new AxisScale(AxisScaleMode.Manual, 380, 780),
                YAxisScale = new AxisScale(AxisScaleMode.Manual, 0, 100),
                Theme = ThemeManager2.CreateIndividualTheme(nameof(ManipulateSpectralEvaluationViewModel), null)
            };

            ReadEvaluationDescription();

            ResetCommand = new RelayCommand(Reset, CanReset);
        }

        /// <summary>
        /// Loads the view state from EvaluationDescription without going through the setters. No
        /// clamping, warning-within-error rule, sync mirroring or Modified takes place: values are
        /// taken as stored, and notifications are raised by hand. A null manipulation leaves that
        /// side's current values in place.
        /// </summary>
        public void ReadEvaluationDescription()
        {
            if (EvaluationDescription.SourceSpectrum != null)
            {
                // The field is set directly, bypassing the Spectrum setter, which would clear the
                // wavelength bounds read from the description just below.
                _spectrum = EvaluationDescription.SourceSpectrum;
                OnPropertyChanged(nameof(Spectrum));
            }

            MetaInfo = _spectrum?.ExtendedInfo != null ? new ModelCheckResultViewModel(ModelCheckResult.Create(null, null, true, ModelCheckResultType.Logging, null), null)
            {
                Details = new SpectrumInformationTreeViewModel(_spectrum.ExtendedInfo)
            } : null;
            OnPropertyChanged(nameof(MetaInfo));

            MinWaveLength.ValueChanged -= OnWaveLengthValueChanged;
            MinWaveLength.NullOrEmptyValue = DefaultMinWaveLength;
            MinWaveLength.DisplayNullOrEmptyValue = Spectrum != null;
            // Unlike the Spectrum setter, the stored bound comes from the description; null still
            // means the spectrum default.
            _minWaveLength = EvaluationDescription.MinWaveLength;
            MinWaveLength.ReadValue();
            MinWaveLength.ValueChanged += OnWaveLengthValueChanged;

            MaxWaveLength.ValueChanged -= OnWaveLengthValueChanged;
            MaxWaveLength.NullOrEmptyValue = DefaultMaxWaveLength;
            MaxWaveLength.DisplayNullOrEmptyValue = Spectrum != null;
            _maxWaveLength = EvaluationDescription.MaxWaveLength;
            MaxWaveLength.ReadValue();
            MaxWaveLength.ValueChanged += OnWaveLengthValueChanged;

            if (EvaluationDescription.MaxErrorManipulation != null)
            {
                // Each non-null manipulation overwrites the smoothing, so when several are present
                // the one read last, the lower warning, wins. Descriptions written by
                // UpdateEvaluationDescription carry the same value in all four.
                _smoothing = EvaluationDescription.MaxErrorManipulation.SavitzkyGolaySmoothingKernelSize;

                _upperErrorEnabled = EvaluationDescription.MaxErrorManipulation.IsEnabled;
                _upperErrorOffset = EvaluationDescription.MaxErrorManipulation.Offset;
                // Bending is read back only when it holds exactly two values. Bending0 is stored
                // halved, so a stored 0.1 reads as 0.2.
                if (EvaluationDescription.MaxErrorManipulation.Bending is double[] arr && arr.Length == 2)
                {
                    _upperErrorBending0 = arr[0] * 2;
                    // Stored arr[1] equals UI bending1 times offset times 4, so this divides back
                    // out. Example: offset 25 and stored 20 give 20 / 25 / 4 = 0.2. The offset
                    // field must already hold the value read above, because the property getter is
                    // used here. An offset of 0 stores no bending, so the current value is kept.
                    if (UpperErrorOffset != 0)
                        _upperErrorBending1 = arr[1] / UpperErrorOffset / 4;
                }

                OnPropertyChanged(nameof(Smoothing));
                OnPropertyChanged(nameof(UpperErrorEnabled));
                OnPropertyChanged(nameof(UpperErrorOffset));
                OnPropertyChanged(nameof(UpperErrorBending0));
                OnPropertyChanged(nameof(UpperErrorBending1));
            }

            if (EvaluationDescription.MaxWarningManipulation != null)
            {
                _smoothing = EvaluationDescription.MaxWarningManipulation.SavitzkyGolaySmoothingKernelSize;

                _upperWarningEnabled = EvaluationDescription.MaxWarningManipulation.IsEnabled;
                _upperWarningOffset = EvaluationDescription.MaxWarningManipulation.Offset;
                if (EvaluationDescription.MaxWarningManipulation.Bending is double[] arr && arr.Length == 2)
                {
                    _upperWarningBending0 = arr[0] * 2;
                    if (UpperWarningOffset != 0)
                        _upperWarningBending1 = arr[1] / UpperWarningOffset / 4;
                }

                OnPropertyChanged(nameof(Smoothing));
                OnPropertyChanged(nameof(UpperWarningEnabled));
                OnPropertyChanged(nameof(UpperWarningOffset));
                OnPropertyChanged(nameof(UpperWarningBending0));
                OnPropertyChanged(nameof(UpperWarningBending1));
            }

            if (EvaluationDescription.MinErrorManipulation != null)
            {
                _smoothing = EvaluationDescription.MinErrorManipulation.SavitzkyGolaySmoothingKernelSize;

                _lowerErrorEnabled = EvaluationDescription.MinErrorManipulation.IsEnabled;
                // Lower offsets are stored negative and negated back here, so a stored -25 reads
                // as 25.
                _lowerErrorOffset = -EvaluationDescription.MinErrorManipulation.Offset;
                if (EvaluationDescription.MinErrorManipulation.Bending is double[] arr && arr.Length == 2)
                {
                    _lowerErrorBending0 = arr[0] * 2;
                    // Lower Bending1 is stored as minus bending1 times offset times 4, so dividing
                    // by the negated offset recovers it. Example: offset 25 and bending1 0.2 are
                    // stored as -25 and -20, and reading gives -20 / -25 / 4 = 0.2. An offset of 0
                    // keeps the current bending1.
                    if (LowerErrorOffset != 0)
                        _lowerErrorBending1 = arr[1] / -LowerErrorOffset / 4;
                }

                OnPropertyChanged(nameof(Smoothing));
                OnPropertyChanged(nameof(LowerErrorEnabled));
                OnPropertyChanged(nameof(LowerErrorOffset));
                OnPropertyChanged(nameof(LowerErrorBending0));
                OnPropertyChanged(nameof(LowerErrorBending1));
            }

            if (EvaluationDescription.MinWarningManipulation != null)
            {
                _smoothing = EvaluationDescription.MinWarningManipulation.SavitzkyGolaySmoothingKernelSize;

                _lowerWarningEnabled = EvaluationDescription.MinWarningManipulation.IsEnabled;
                // Same negation as the lower error offset, so a stored -10 reads as a lower
                // warning offset of 10.
                _lowerWarningOffset = -EvaluationDescription.MinWarningManipulation.Offset;
                if (EvaluationDescription.MinWarningManipulation.Bending is double[] arr && arr.Length == 2)
                {
                    _lowerWarningBending0 = arr[0] * 2;
                    if (LowerWarningOffset != 0)
                        _lowerWarningBending1 = arr[1] / -LowerWarningOffset / 4;
                }

                OnPropertyChanged(nameof(Smoothing));
                OnPropertyChanged(nameof(LowerWarningEnabled));
                OnPropertyChanged(nameof(LowerWarningOffset));
                OnPropertyChanged(nameof(LowerWarningBending0));
                OnPropertyChanged(nameof(LowerWarningBending1));
            }

            // The field is set directly, because the setter would copy upper values onto lower
            // ones. Sync comes on only when all eight pairs already match, so an edit after
            // loading an asymmetric description doesn't start mirroring one side onto the other.
            // The defaults (25 and 10 offsets, 0.2 and 0 bendings on both sides) give true.
            _syncUpperAndLowerLimits =
                _upperErrorEnabled == _lowerErrorEnabled &&
                _upperWarningEnabled == _lowerWarningEnabled &&
                _upperErrorOffset == _lowerErrorOffset &&
                _upperWarningOffset == _lowerWarningOffset &&
                _upperErrorBending0 == _lowerErrorBending0 &&
                _upperWarningBending0 == _lowerWarningBending0 &&
                _upperErrorBending1 == _lowerErrorBending1 &&
                _upperWarningBending1 == _lowerWarningBending1;
            OnPropertyChanged(nameof(SyncUpperAndLowerLimits));

            // Also replaces EvaluationDescription, either with one rebuilt from the loaded state
            // or, without a spectrum, with an empty default.
            UpdatePreview();
        }

        /// <summary>
        /// Shared by both wavelength text boxes; it raises Modified and redraws, the same two steps
        /// the property setters take.
        /// </summary>
        private void OnWaveLengthValueChanged(object sender, EventArgs e)
        {
            InvokeModified();
            UpdatePreview();
        }

        /// <summary>
        /// Starts from a new description, so nothing from an earlier description is carried into
        /// the preview.
        /// </summary>
        private SpectralEvaluationDescription CreateSpectralEvaluationDescription()
        {
            var evalDescr = new SpectralEvaluationDescription();
            UpdateEvaluationDescription(evalDescr);
            return evalDescr;
        }

        /// <summary>
        /// Insert and/or update the given spectrum evaluation description.
        /// </summary>
        public void UpdateEvaluationDescription(SpectralEvaluationDescription evaluationDescription)
        {
            // The target's NominalManipulation and its four limit manipulations must be non-null,
            // as they are written without checks. Wavelength bounds are copied as stored, so a
            // bound left at the spectrum default is written as null rather than as a number.
            evaluationDescription.SourceSpectrum = Spectrum;
            evaluationDescription.MinWaveLength = _minWaveLength;
            evaluationDescription.MaxWaveLength = _maxWaveLength;

            // set the common smoothing (shared among all limits) component
            var smoothing = (int)Math.Round(Smoothing);
            // Math.Round rounds half to even by default, so a smoothing of 2.5 becomes kernel size
            // 2 and 3.5 becomes 4.
            evaluationDescription.NominalManipulation.SavitzkyGolaySmoothingKernelSize = smoothing;

            // lower warning
            evaluationDescription.MinWarningManipulation.IsEnabled = LowerWarningEnabled;
            evaluationDescription.MinWarningManipulation.SavitzkyGolaySmoothingKernelSize = smoothing;
            // Lower offsets are written negated, so a lower warning offset of 10 is stored as -10;
            // ReadEvaluationDescription negates it back.
            evaluationDescription.MinWarningManipulation.Offset = -LowerWarningOffset;
            // Bending0 is halved, and Bending1 is scaled by four times the offset and negated on
            // the lower side. Example: bending0 0.2, bending1 0.1 and offset 10 give { 0.1, -4 }.
            evaluationDescription.MinWarningManipulation.Bending = new double[] { LowerWarningBending0/2, -LowerWarningBending1 * LowerWarningOffset * 4};

            // upper warning
            evaluationDescription.MaxWarningManipulation.IsEnabled = UpperWarningEnabled;
            evaluationDescription.MaxWarningManipulation.SavitzkyGolaySmoothingKernelSize = smoothing;
            evaluationDescription.MaxWarningManipulation.Offset = UpperWarningOffset;
            // The upper side has no negation: bending0 0.2, bending1 0.1 and offset 10 give { 0.1,
            // 4 }, and the offset stays 10.
            evaluationDescription.MaxWarningManipulation.Bending = new double[] { UpperWarningBending0/2, UpperWarningBending1 * UpperWarningOffset*4 };

            // lower error
            evaluationDescription.MinErrorManipulation.IsEnabled = LowerErrorEnabled;
            evaluationDescription.MinErrorManipulation.SavitzkyGolaySmoothingKernelSize = smoothing;
            evaluationDescription.MinErrorManipulation.Offset = -LowerErrorOffset;
            // Same conversion as the lower warning: error offset 25 with bending1 0.2 stores -25
            // and a second bending value of -20.
            evaluationDescription.MinErrorManipulation.Bending = new double[] { LowerErrorBending0/2, -LowerErrorBending1 * LowerErrorOffset * 4 };

            // upper error
            evaluationDescription.MaxErrorManipulation.IsEnabled = UpperErrorEnabled;
            evaluationDescription.MaxErrorManipulation.SavitzkyGolaySmoothingKernelSize = smoothing;
            evaluationDescription.MaxErrorManipulation.Offset = UpperErrorOffset;
            // Upper error offset 25 with bending1 0.2 stores 25 and a second bending value of 20,
            // the case the reading comment traces back.
            evaluationDescription.MaxErrorManipulation.Bending = new double[] { UpperErrorBending0 / 2, UpperErrorBending1 * UpperErrorOffset * 4 };

            // Called only after every input above is in place. UpdatePreview reads NominalValue
            // and the four limit values from the description after this method returns.
            evaluationDescription.UpdateEvaluationSpectra();
        }
    }
}
