/*
 * Property editor for the per-module averaging counts of a spectral unit. The constructor reads
 * the unit parameters to learn which of the transmission, reflection and bypass channels exist and
 * up to two spectral ranges, in ascending SpectralRange order. Each channel-and-range property
 * maps to a slot in the Averages array: the position in ModuleParameters of the module with that
 * type and range. Reads outside the array give 0. Writes are clamped to the model's limits, change
 * the array in place and notify the parent list. SynchronizedAverage shows the first slot and
 * writes one value to every channel-and-range pair the unit has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class AveragesSettingsPropertyViewModel : PropertyListItemViewModel
    {
        /// <summary>
        /// The order of ModuleParameters in this object defines which Averages slot belongs to
        /// which module.
        /// </summary>
        private readonly SpectralUnitParameter _unitParameter;

        /// <summary>
        /// A null array is treated as empty, so every getter returns 0 and every setter does
        /// nothing.
        /// </summary>
        private uint[] Averages => ((AveragesSettings) Value).Averages ?? Array.Empty<uint>();

        public bool HasTransmissionChannel { get; }

        public bool HasReflectionChannel { get; }

        public bool HasBypassChannel { get; }

        /// <summary>
        /// Bypass is shown only when the unit does not offer the HighSpeed operation behaviour.
        /// </summary>
        public bool ShowBypassChannel { get; }

        public bool HasRange1 { get; }

        public LazyLocalizationString Range1Label { get; }

        /// <summary>
        /// Keeps the enum default when no module gives a first range; the same holds for
        /// Range2Type.
        /// </summary>
        public SpectralRange Range1Type { get; }

        public bool HasRange2 { get; }

        public LazyLocalizationString Range2Label { get; }

        public SpectralRange Range2Type { get; }

        public uint TransmissionRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range1Type);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range1Type, value);
        }

        public uint TransmissionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range2Type);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range2Type, value);
        }

        public uint ReflectionRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range1Type);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range1Type, value);
        }

        public uint ReflectionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range2Type);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range2Type, value);
        }

        public uint BypassRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range1Type);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range1Type, value);
        }

        public uint BypassRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range2Type);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range2Type, value);
        }

        public bool HasSynchronizedAverage { get; }

        public uint SynchronizedAverage
        {
            // When measurements are synchronized, the first slot stands for all of them. It is 0
            // when the array is empty.
            get => Averages.Length == 0 ? 0 : Averages[0];
            set
            {
                if (SynchronizedAverage == value)
                {
                    return;
                }
                // Each setter clamps and raises its own notification. Only the channels and ranges
                // the unit actually has are written.
                if (HasRange1)
                {
                    if (HasBypassChannel)
                    {
                        BypassRange1Average = value;
                    }
                    if (HasReflectionChannel)
                    {
                        ReflectionRange1Average = value;
                    }
                    if (HasTransmissionChannel)
                    {
                        TransmissionRange1Average = value;
                    }
                }

                if (HasRange2)
                {
                    if (HasBypassChannel)
                    {
                        BypassRange2Average = value;
                    }
                    if (HasReflectionChannel)
                    {
                        ReflectionRange2Average = value;
                    }
                    if (HasTransmissionChannel)
                    {
                        TransmissionRange2Average = value;
                    }
                }

                // Raised once after all the writes, whether or not any slot actually changed.
                OnPropertyChanged();
            }
        }

        public AveragesSettingsPropertyViewModel(IProperty model, SpectralUnitParameter unitParameter)
            : base(model, true)
        {
            _unitParameter = unitParameter;

            // Only the transmission channel's own transmission modules count toward its ranges.
            var transmissionChannelParameter = _unitParameter.SpectralChannelParameters
                .FirstOrDefault(x => x.SpectralChannelType == SpectralMeasurementChannelType.Transmission);
            if (transmissionChannelParameter is not null)
            {
                HasTransmissionChannel = true;
                
                var spectralModules = transmissionChannelParameter.SpectrumSourceParameters
                    .Where(x => x.ModuleType == SpectralMeasurementChannelType.Transmission)
                    .OrderBy(x => x.SpectralRange)
                    .ToArray();
                // The lowest range becomes range 1 and the next becomes range 2. Any further
                // modules are ignored.
                var spectralModule1 = spectralModules.FirstOrDefault();
                var spectralModule2 = spectralModules.Length > 1 ? spectralModules[1] : null;

                if (spectralModule1 is not null)
                {
                    HasRange1 = true;
                    Range1Type = spectralModule1.SpectralRange;
                }
                if (spectralModule2 is not null)
                {
                    HasRange2 = true;
                    Range2Type = spectralModule2.SpectralRange;
                }
            }

            // Reflection is processed after transmission. When both exist, reflection's ranges
            // overwrite Range1Type and Range2Type. A reflection channel with a single range leaves
            // transmission's range 2 in place.
            var reflectionChannelParameter = _unitParameter.SpectralChannelParameters
                .FirstOrDefault(x => x.SpectralChannelType == SpectralMeasurementChannelType.Reflection);
            if (reflectionChannelParameter is not null)
            {
                HasReflectionChannel = true;

                var spectralModules = reflectionChannelParameter.SpectrumSourceParameters
                    .Where(x => x.ModuleType == SpectralMeasurementChannelType.Reflection)
                    .OrderBy(x => x.SpectralRange)
                    .ToArray();
                var spectralModule1 = spectralModules.FirstOrDefault();
                var spectralModule2 = spectralModules.Length > 1 ? spectralModules[1] : null;

                if (spectralModule1 is not null)
                {
                    HasRange1 = true;
                    Range1Type = spectralModule1.SpectralRange;
                }
                if (spectralModule2 is not null)
                {
                    HasRange2 = true;
                    Range2Type = spectralModule2.SpectralRange;
                }
            }


            // Bypass is detected from the source parameters of any channel rather than from a
            // channel of its own.
            HasBypassChannel = _unitParameter.SpectralChannelParameters.SelectMany(x => x.SpectrumSourceParameters)
                .Any(x => x.ModuleType == SpectralMeasurementChannelType.Bypass);
            ShowBypassChannel = HasBypassChannel && !_unitParameter.AvailableOperationBehaviours.Contains(SpectralOperationBehavior.HighSpeed);

            // Labels are built even when a range is absent, using the default range value.
            Range1Label = Range1Type.ToDescription().ToLocalizableText();
            Range2Label = Range2Type.ToDescription().ToLocalizableText();

            // Synchronized editing is offered only when the unit is initialized or complete and
            // its measurements are synchronized.
            HasSynchronizedAverage = (_unitParameter.IsInitialized || _unitParameter.IsComplete) 
                                     && _unitParameter.SynchronizeMeasurements;
        }

        /// <summary>
        /// Returns the position of the first module matching both type and range, or -1 if none
        /// matches. For example, with modules [Transmission/A, Reflection/A, Bypass/A],
        /// Reflection/A gives 1.
        /// </summary>
        private int GetModuleIndex(SpectralMeasurementChannelType type, SpectralRange range)
        {
            var moduleIndex = -1;
            foreach (var spectrumSourceParameter in _unitParameter.ModuleParameters)
            {
                moduleIndex++;
                if (spectrumSourceParameter.ModuleType == type && spectrumSourceParameter.SpectralRange == range)
                {
                    return moduleIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns 0 both when no module matches and when the array is shorter than the module
        /// index.
        /// </summary>
        private uint GetAverage(SpectralMeasurementChannelType type, SpectralRange range)
        {
            var index = GetModuleIndex(type, range);
            if (index < 0 || index >= Averages.Length)
            {
                return 0;
            }
            return Averages[index];
        }

        /// <summary>
        /// The caller's member name, such as ReflectionRange2Average, becomes the name of the
        /// property that is notified.
        /// </summary>
        private void SetAverage(SpectralMeasurementChannelType type, SpectralRange range, uint value, [CallerMemberName] string propertyName = null)
        {
            // Clamps to the model's limits. For example, with Min 1 and Max 100, 0 becomes 1 and
            // 250 becomes 100.
            var validatedValue =  System.Math.Max((uint) Model.MinValue, System.Math.Min((uint) Model.MaxValue, value));
            // Compares after clamping, so a value that clamps to the stored one changes nothing.
            if (GetAverage(type, range) == validatedValue)
            {
                return;
            }
            var index = GetModuleIndex(type, range);
            if (index >= 0 && index < Averages.Length)
            {
                // Writes into the array returned by the current value's Averages instead of
                // assigning Value. The parent is then told through InvokePropertyModified with the
                // model's name.
                Averages[index] = validatedValue;
                OnPropertyChanged(propertyName);
                List.Parent.InvokePropertyModified(Model.Name);
            }
        }
    }
}
