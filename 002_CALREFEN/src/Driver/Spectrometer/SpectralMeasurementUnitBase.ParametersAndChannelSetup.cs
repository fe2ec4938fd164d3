/*
 * Sets up the measurement parameters of a spectral measurement unit, sorts its spectrum sources
 * into reflection, transmission, bypass and emission channel groups, and runs the background
 * reading loop. SeparateSpectrumSourceViaTypes collects source indexes per type and passes them to
 * PrepareWavelengthsAndMerging. That method validates the channel counts, may build an
 * interpolated wavelength grid (auto-detected from the sources' overlap, known ranges and lamp
 * children), and initializes each channel group. PrepareResultChannels then builds the
 * normalization channels from those groups' merged wavelengths, so it depends on the groups being
 * initialized first. OnMeasurementParameterChanged keeps dependent parameters and the TriggerMode
 * member in step with edits. BwThreadRunner reads until cancelled, raises data and error events,
 * and clears the running state under the start/stop lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Interfaces;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Panels;
using CALREFEN.Properties;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase
	{
	    #region MeasurementParameters

	    /// <summary>
	    /// Builds the default parameter set, with each Property keyed by its name string. SortOrder
	    /// groups the entries: general ones at 10 and 20, stream mode at 200 to 202, compensations
	    /// and results at 300 to 303, and the merge wavelength at 20010.
	    /// </summary>
	    public void BuildDefaultSpectralMeasurementUnitMeasurementParameter()
	    {
            // The merge wavelength is stored as a hidden, read-only entry holding the current
            // MergeWavelength, so it travels with the set but cannot be edited here.
            var prop = new Property("widerangemergelambda", MergeWavelength)
            {
                Category = DataResources.WavelengthRange,
	            IsVisible = false, 
                IsReadOnly = true,
                SortOrder = 20010
            };
	        MeasurementParameter.Add(prop);

	        prop = new Property("TriggerMode", typeof(TriggerMode), TriggerMode.None)
	        {
	            Category = CommonResources.General,
	            Description = "CALREFEN.Driver.MeasurementParameter.TriggerModeDescription",
	            DisplayName = "Trigger Mode",
	            IsReadOnly = false,                
                EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
                AvailableValues = AvailableTriggerModes.Cast<object>().ToArray()
	        };
            // The trigger selector is shown only when there is a real choice. With zero or one
            // available mode it stays hidden but still carries its value.
            prop.IsVisible = ((object[]) prop.AvailableValues).Length > 1;
            prop.SortOrder = 10;
	        MeasurementParameter.Add(prop);            

	        // Starts at UnknownBehaviour; the selectable values are taken from
	        // AvailableOperationBehavior at build time.
	        prop = new Property("OperationBehaviourEnum", typeof (SpectralOperationBehavior), SpectralOperationBehavior.UnknownBehaviour)
	        {
                Category = CommonResources.General,
	            Description = "OperationBehavior_Description",
	            IsReadOnly = false,
	            IsVisible = true,
                DisplayName = DataResources.OpBehavior,                
                EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
                AvailableValues = AvailableOperationBehavior.Cast<object>().ToArray(),
                SortOrder = 20
	        };
            MeasurementParameter.Add(prop);



            //
            // compensations
            //
            ModuleCompensationFlags compensations = ModuleCompensationFlags.NettoSignal;
            // If the set already holds a compensation selection, that value is kept and the old
            // entry removed. A rebuild therefore refreshes the allowed values without losing the
            // existing choice; otherwise NettoSignal is the starting value.
            if(MeasurementParameter.Contains("CompensationsToBeDone"))
            {
                compensations = (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDone"].Value;
                MeasurementParameter.Remove("CompensationsToBeDone");
            }
            // The helper receives the selection by reference and may adjust it to fit the returned
            // list. False selects the sample-measurement variant, and the current initialization
            // state is passed along.
            List<ModuleCompensationFlags> values = GetPossibleCompensationValues(ref compensations, false, IsInitialized); // use dialog own defaults

            // Created with the possibly adjusted selection, so the stored value agrees with
            // AvailableValues.
            prop = new Property("CompensationsToBeDone", typeof(ModuleCompensationFlags), compensations)
            {
                // BE CAREFUL when changing key names because preset files are linked to those!

	            IsReadOnly = false,
	            IsVisible = true,
                AvailableValues = values.Cast<object>().ToArray()
            };
            prop.Category = "CALREFEN.DRIVER.MeasurementUnit.MeasurementParameterCategoryResults";
            prop.DisplayName = "Compensations";
            prop.Description = "Compensations_Description";
            prop.SortOrder = 300;
            MeasurementParameter.Add(prop);


            // Same carry-over as above for the reference-measurement compensations, this time
            // passing true to the helper.
            compensations = ModuleCompensationFlags.NettoSignal;
            if (MeasurementParameter.Contains("CompensationsToBeDoneForReferences"))
            {
                compensations = (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDoneForReferences"].Value;
                MeasurementParameter.Remove("CompensationsToBeDoneForReferences");
            }
            values = GetPossibleCompensationValues(ref compensations, true, IsInitialized); // use dialog own defaults

            prop = new Property("CompensationsToBeDoneForReferences", typeof(ModuleCompensationFlags), compensations)
            {
                // BE CAREFUL when changing key names because preset files are linked to those!

	            IsReadOnly = false,
	            IsVisible = true,
                AvailableValues = values.Cast<object>().ToArray()
            };
            prop.Category = "CALREFEN.DRIVER.MeasurementUnit.MeasurementParameterCategoryReferences";
            prop.DisplayName = "CompensationsForReferences";
            prop.Description = "Compensations_Description";
            prop.SortOrder = 302;
            MeasurementParameter.Add(prop);

            // The result selections start at None on every build. Unlike the compensation entries,
            // they are not carried over from an existing set and get no list of available values
            // here.
            prop = new Property("CompensationsToDeliver", typeof(ModuleResultFlags), ModuleResultFlags.None)
            {
                // BE CAREFUL when changing key names because preset files are linked to those!

	            IsReadOnly = false,
	            IsVisible = true                
            };
            prop.Category = "CALREFEN.DRIVER.MeasurementUnit.MeasurementParameterCategoryResults";
            prop.DisplayName = "Results";
            prop.Description = "Results_Description";
            prop.SortOrder = 301;
            MeasurementParameter.Add(prop);

            prop = new Property("CompensationsToDeliverForReferences", typeof(ModuleResultFlags), ModuleResultFlags.None)
            {
                // BE CAREFUL when changing key names because preset files are linked to those!

	            IsReadOnly = false,
	            IsVisible = true                
            };
            prop.Category = "CALREFEN.DRIVER.MeasurementUnit.MeasurementParameterCategoryReferences";
            prop.DisplayName = "ResultsForReferences";
            prop.Description = "Results_Description";
            prop.SortOrder = 303;
            MeasurementParameter.Add(prop);


            //
            // stream  mode parameters
            //
            prop = new Property("CycleCount", typeof(uint), 0)
	        {
	            IsReadOnly = false,
	            IsVisible = true,
	            Category = "Stream mode",
	            DisplayName = "Cycle count",
	            Description = "CycleCount_Description",
	            MinValue = 0,
	            MaxValue = 1000000,
                SortOrder = 200
	        };
	        // Cycle count accepts 0 to 1000000. Under plate-recognition trigger modes,
	        // OnMeasurementParameterChanged relabels it as the step number.
	        MeasurementParameter.Add(prop);

	        // Cycle interval in milliseconds, from 0 to 3600000, which is up to one hour. Under
	        // plate-recognition trigger modes it is relabelled as the step interval.
	        prop = new Property("CycleIntervallMs", typeof(uint), 0)
            {
	            IsReadOnly = false,
	            IsVisible = true,
	            Category = "Stream mode",
	            DisplayName = "Cycle time",
	            Description = "CycleTime_Description",
	            MinValue = 0,
                MaxValue = 3600000,
                SortOrder = 201
            };
	        MeasurementParameter.Add(prop);
            // Delay in milliseconds, limited to the range 0 to 65535.
            prop = new Property("MeasurementDelayMs", typeof(uint), 0)
	        {
	            IsReadOnly = false,
	            IsVisible = true,
	            Category = "Stream mode",
	            DisplayName = "Measurement delay",
	            Description = "MeasurementDelay_Description",
	            MinValue = 0,
                MaxValue = 65535,
                SortOrder = 202
	        };
	        MeasurementParameter.Add(prop);
	    }


	    /// <summary>
	    /// Reacts to changes of individual parameters. The sender must be a Property; other senders
	    /// and parameter names not listed below are ignored.
	    /// </summary>
	    private void OnMeasurementParameterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	    {
	        var prop = sender as Property;
	        if (prop != null)
	        {
	            switch (prop.Name)
	            {
	                case "TriggerMode":
	                    // Copies the edited value into the TriggerMode member before relabelling
	                    // and before PrepareStreamParameter runs, so both see the new mode.
	                    TriggerMode = (TriggerMode)MeasurementParameter["TriggerMode"].Value;

	                    // dependent parameters
	                    var tmpTrigger = TriggerMode == TriggerMode.PlaterecognitionWithInterval || TriggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
	                    // For the two plate-recognition modes the stream parameters are reused per
	                    // plate: CycleCount becomes the step count and CycleIntervallMs the step
	                    // interval. Any other mode restores the default texts.
	                    MeasurementParameter["CycleCount"].DisplayName = tmpTrigger ? "Step number" : "Cycle count";
	                    MeasurementParameter["CycleCount"].Description = tmpTrigger ? "Number of measurements for a plate" : "CycleCount_Description";
                        MeasurementParameter["CycleIntervallMs"].DisplayName = tmpTrigger ? "Step" : "Cycle time";
                        MeasurementParameter["CycleIntervallMs"].Description = tmpTrigger ? "interval in ms" : "CycleTime_Description";
	                    PrepareStreamParameter();
                        break;

                    case "CompensationsToBeDone":
                        // Re-evaluates the allowed compensations for the new selection. The
                        // available list is replaced first, so a value corrected by the helper is
                        // always one of the offered ones. Only a changed value is written back.
                        ModuleCompensationFlags comp = (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDone"].Value;
                        var l = GetPossibleCompensationValues(ref comp, false, IsInitialized);
                        MeasurementParameter["CompensationsToBeDone"].AvailableValues = l.Cast<object>().ToArray();
                        if(comp != (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDone"].Value)
                        {
                            MeasurementParameter["CompensationsToBeDone"].Value = comp;
                        }
                        break;
                    case "CompensationsToBeDoneForReferences":
                        // Same handling as above for reference measurements, passing true to the
                        // helper.
                        comp = (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDoneForReferences"].Value;
                        l = GetPossibleCompensationValues(ref comp, true, IsInitialized);
                        MeasurementParameter["CompensationsToBeDoneForReferences"].AvailableValues = l.Cast<object>().ToArray();
                        if(comp != (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDoneForReferences"].Value)
                        {
                            MeasurementParameter["CompensationsToBeDoneForReferences"].Value = comp;
                        }
                        break;
	            }
	        }
	    }

	    

        #endregion

        #region  thread middleware method
        // executes in seperate thread thread
        public void BwThreadRunner(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The worker argument must be a ReadMode. UniqueID and Name are read before the loop
            // so the wrapped exception below can carry them.
            var readMode = (ReadMode)e.Argument;
            var id = UniqueID;
            var name = Name;
            try
            {
                // Marks reading as running. The finally block resets this under the start/stop
                // lock, together with clearing _readBw, however the loop ends.
                _readingRunning.Set();

                // loop until cancel pending detected 
                while (!IsCancellationPending)
                {
                    // Execute a measurement and convert the result
                    var chScan = ExecuteReading();

                    // A null or empty scan raises no event and does not end single mode. Single
                    // mode therefore keeps reading until it gets one non-empty scan or is
                    // cancelled.
                    if (chScan != null && chScan.Count > 0)
                    {
                        // pass the measurement result to subscribers
                        RaiseDataReadEvent(chScan);

                        if (readMode.Equals(ReadMode.Single))
                        {
                            break;
                        }
                    }

                    if (IsCancellationPending)
                    {
                        break;
                    }
                    // Sleep(0) gives the rest of the time slice to other ready threads between
                    // readings without adding a fixed delay.
                    Thread.Sleep(0);
                }
            }
            catch (DataServiceException ex)
            {
                // Data-service exceptions are logged and passed on unchanged. Any other exception
                // is wrapped in a DataServiceException with the unit's id and name, so subscribers
                // receive that type in both cases.
                Logger.Warning(nameof(SpectralMeasurementUnitBase), ex.Message);
                RaiseErrorEvent(ex);
            }
            catch (Exception ex)
            {
                Logger.Warning(nameof(SpectralMeasurementUnitBase), ex.Message);
                RaiseErrorEvent(new DataServiceException(id, ex.Message, name));
            }
            finally
            {
                try
                {
                    // AntiSolarization runs on every exit from the loop. Its own try keeps a
                    // failure here from skipping the state reset below.
                    AntiSolarization();
                }
                catch (Exception ex)
                {
                    Logger.Error(Name, "Error while stopping reading: " + ex.Message);
                }

                // Both changes are made under _startStopLockObject, so code holding that lock
                // never sees one change without the other.
                lock (_startStopLockObject)
                {
                    _readingRunning.Reset();
                    _readBw = null;
                }
            }
        }


        #endregion

        #region abstract functions - overload to define the module specifics


        /// <summary>
        /// Rejects the configuration at the first source typed Recipient by throwing a
        /// ComposableException with that source's id and name. Derived units may override this
        /// rule.
        /// </summary>
        protected virtual void CheckSpectrumSourceTypes()
        {
            foreach (var ss in SpectrumSources)
            {
                if (ss.SpectralType == SpectralMeasurementChannelType.Recipient)
                {
                    throw new ComposableException(ss.UniqueID, string.Format("Spectral type '{0}' does not fit".Localize(), ss.SpectralType), ss.Name);
                }

            }       
        }

        /// <summary>
        /// Sorts the sources into per-type lists of positions in SpectrumSources, then hands them
        /// on for validation and channel setup.
        /// </summary>
        protected void SeparateSpectrumSourceViaTypes()
        {
            var reflectionIndexes = new List<int>();
            var transmissionIndexes = new List<int>();
            var transmissionEmissionIndexes = new List<int>();
            var emissionIndexes = new List<int>();

            for (int i = 0; i < SpectrumSources.Count; i++)
            {
                switch (SpectrumSources[i].SpectralType)
                {
	                // Bypass sources go into the list passed on as the bypass indexes. Each type
	                // can be excluded by its ignore flag, and types not listed here are skipped.
	                case SpectralMeasurementChannelType.Bypass:
	                    if (_ignoreBypass) continue;
	                    transmissionEmissionIndexes.Add(i);
                        break;
                    case SpectralMeasurementChannelType.Reflection:
                        if (_ignoreR)
                        {
                            continue;
                        }
                        reflectionIndexes.Add(i);
                        break;
                    case SpectralMeasurementChannelType.Transmission:
                        if (_ignoreT)
                        {
                            continue;
                        }
                        transmissionIndexes.Add(i);
                        break;
                    case SpectralMeasurementChannelType.Emission:
                        if (_ignoreE)
                        {
                            continue;
                        }
                        emissionIndexes.Add(i);
                        break;
                    default:
                        continue;
                }

            }
            // The merge wavelength is passed as a one-element array. The computed sample
            // wavelengths are discarded because the channel groups keep their own merged waves.
            var mergeWaves = new[] { MergeWavelength };
	        PrepareWavelengthsAndMerging(reflectionIndexes, transmissionIndexes, transmissionEmissionIndexes, emissionIndexes, mergeWaves, out double[] _);
        }

        

        /// <summary>
        /// Must run after the channel groups are initialized, because the three normalization
        /// channels are built from their merged wavelengths and used pixel ranges.
        /// </summary>
        protected void PrepareResultChannels()
        {
            var hasTchannel = SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission);
            var hasRchannel = SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection);
            var hasEchannel = SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Emission);

            //
            // verify certificates only if its not an emission measurement
            //
            if (!hasEchannel)
            {
                // Certificate value ranges are checked only when no source is of emission type.
                CheckCertificatesForValidValueRange();
            }


            if (InfoDistanceCompensation != null)
            {
                // Any distance compensation receives the current merge wavelength before it is
                // handed to the reflection channel.
                InfoDistanceCompensation.MergeWavelength = MergeWavelength;
            }

            // All three channels are rebuilt on every call. Transmission uses bypass wavelengths
            // only when _useBypassForTransmission is set, gets no reference standards, and takes
            // reflection feedback only when reflection channels exist.
            _transmissionResultChannel = new NormalizationChannel(SpectralMeasurementChannelType.Transmission, TransmissionChannels.MergedWaves,
                _useBypassForTransmission ? BypassChannels.MergedWaves : null, null, null, 
                ReflectionChannels.Count > 0 ? ReflectionFeedBack : null, AdditionalCorrectionT, TransmissionResultChannelName, UseAdaptionToBypassWavelengths, null,
                TransmissionChannels.UsedPixelRanges(), _compensationInfo.ReferenceVerification, IgnoreCertificateErrors);

            _reflectionResultChannel = new NormalizationChannel(SpectralMeasurementChannelType.Reflection, ReflectionChannels.MergedWaves,
                _useBypassForReflection ? BypassChannels.MergedWaves : null, ReflectionMaximumReferenceStandard, ReflectionMinimumReferenceStandard,
                ReflectionFeedBack, AdditionalCorrectionR, ReflectionResultChannelName, UseAdaptionToBypassWavelengths, InfoDistanceCompensation, 
                ReflectionChannels.UsedPixelRanges(), _compensationInfo.ReferenceVerification, IgnoreCertificateErrors);

            // Emission gets no bypass, no minimum standard, no feedback and no extra correction,
            // and never adapts to bypass wavelengths.
            _emissionResultChannel = new NormalizationChannel(SpectralMeasurementChannelType.Emission, EmissionChannels.MergedWaves,
                null, ReflectionMaximumReferenceStandard, null, null, null, EmissionResultChannelName, false, null, 
                EmissionChannels.UsedPixelRanges(), _compensationInfo.ReferenceVerification, IgnoreCertificateErrors);

            int count = 0;

            if (hasTchannel)
            {
                // Each status value description is created and registered once per type and reused
                // on later calls. count tallies the result types present.
                if (_transmissionResultChannelStatusValueDescription == null)
                {
                    _transmissionResultChannelStatusValueDescription = new StatusValueDescription(Name, typeof(Spectrum), "Transmission",
                        "Transmission", StatusValueClass.Data, StatusValueScope.Device, CALREFEN.Common.EngineeringUnitCode.None);
                    RegisterStatusValueProperty(_transmissionResultChannelStatusValueDescription);
                }
                count++;
            }

            if (hasRchannel)
            {
                if (_reflectionResultChannelStatusValueDescription == null)
                {
                    _reflectionResultChannelStatusValueDescription = new StatusValueDescription(Name, typeof(Spectrum), "Reflection",
                        "Reflection", StatusValueClass.Data, StatusValueScope.Device, CALREFEN.Common.EngineeringUnitCode.None);
                    RegisterStatusValueProperty(_reflectionResultChannelStatusValueDescription);
                }
                count++;
            }

            if (hasEchannel)
            {
                if (_emissionResultChannelStatusValueDescription == null)
                {
                    _emissionResultChannelStatusValueDescription = new StatusValueDescription(Name, typeof(Spectrum), "Emission",
                        "Emission", StatusValueClass.Data, StatusValueScope.Device, CALREFEN.Common.EngineeringUnitCode.None);
                    RegisterStatusValueProperty(_emissionResultChannelStatusValueDescription);
                }
                count++;
            }
            // The integration time factors need one entry per present result type. When the length
            // differs, including when the array is null, they are reset to all 1.0; otherwise
            // existing factors are kept. For example, transmission plus reflection gives count 2
            // and [1.0, 1.0].
            if ((SampleMeasurementIntegrationTimeFactors?.Length ?? 0) != count)
            {
                SampleMeasurementIntegrationTimeFactors = Enumerable.Repeat(1.0, count).ToArray();
            }
        }


        #endregion

        #region calculations


        /// <summary>
        /// Returns [lowest, highest] over the first and last wavelength of each listed source, or
        /// null when no index is given. Both ends are compared, so ascending and descending arrays
        /// give the same result. A source with a null or empty array counts as 0 at both ends.
        /// Example: sources spanning 400–1000 and 350–1100 give [350, 1100].
        /// </summary>
        private static double[] GetMaxRange(IComposableCollection<ISpectrumSource> ssc, List<int> indexes)
        {
            if (indexes == null || indexes.Count == 0) return null;

            double[] minmax = { double.MaxValue, double.MinValue };
            foreach (var i in indexes)
            {
                var ws = (double[])ssc[i].WavelengthArray;
                var wsLengthGt0 = ws?.Length > 0;
                var wsfirst = wsLengthGt0 ? ws[0] : 0;
                var wslast = wsLengthGt0 ? ws[ws.Length - 1] : 0;
                if (minmax[0] > wsfirst) minmax[0] = wsfirst; 
                if (minmax[1] < wsfirst) minmax[1] = wsfirst;
                if (minmax[0] > wslast) minmax[0] = wslast; 
                if (minmax[1] < wslast) minmax[1] = wslast;
            }
            return minmax;
        }

        /// <summary>
        /// Chooses the interpolation start, end and step. First it takes the overlap of all
        /// non-empty ranges: the largest start and the smallest end.
        /// </summary>
        private void AutoDetectInterpolationParameter(IEnumerable<double[]> checks, bool cooledNir)
        {
            var maxMin = double.MinValue;
            var minMax = double.MaxValue;
            // Example: ranges [400, 1000] and [350, 1100] give maxMin 400 and minMax 1000.
            foreach (var wave in checks.Where(wave => wave != null && wave.Length != 0))
            {
                if (wave[0] > maxMin)
                {
                    maxMin = wave[0];
                }
                if (wave[wave.Length - 1] < minMax)
                {
                    minMax = wave[wave.Length - 1];
                }

            }

            // step 2 find matching configured wavelength range
            double stepWidth = 2;
            // On a match, the helper overwrites the overlap and step with the configured range.
            // With no match it returns a negative index and leaves them untouched, so stepWidth
            // stays 2.
            var rangeIndex = AutoRangeDetect(ref maxMin, ref minMax, ref stepWidth, cooledNir);

            // step 3 - determine the range
            if (rangeIndex >= 0)
            {
                // All spectrum sources are somehow within known range
                var first = true;

                // Special lamp handling!
                if (AutoRangeDetectLampSpecial(rangeIndex, ref maxMin, ref minMax, cooledNir))
                {
                    // Here a derived unit's lamp handling has already replaced the range through
                    // its ref arguments.
                    InterpolatedStartWave = maxMin;
                    InterpolatedEndWave = minMax;
                }
                else
                {

                    // The configured range is the default. The first connected lamp child that
                    // reports a range replaces it, and later ones widen it to the union of
                    // smallest start and largest end.
                    InterpolatedStartWave = maxMin;
                    InterpolatedEndWave = minMax;

                    // There might be lamps controled by the measurement unit

                    var lampControlChilds = new List<ILampControl>();
                    GetConnectedChildObjectsOfType<ILampControl, ILampControl>(this, lampControlChilds); //get all children of controlling measurement unit here

                    foreach (var lampControlChild in lampControlChilds)
                    {
                        // A lamp that reports no range is skipped. The out arguments overwrite
                        // maxMin and minMax, which are no longer needed after the assignments
                        // above.
                        if (!lampControlChild.AutoRangeDetect(rangeIndex, out maxMin, out minMax, cooledNir)) continue;
                        // A reported range of 0 to 0 means the lamp type does not fit the found
                        // modules. This throws unless IgnoreCertificateErrors is set, in which
                        // case that lamp is simply ignored.
                        if (maxMin == 0 && minMax == 0)
                        {
                            if (!IgnoreCertificateErrors)
                            {
                                throw new NotInitializedException(UniqueID,
                                    string.Format(
                                        "The configured lamp type of '{0}' is not suitable for the operation with the spectrometer modules found during initialization."
                                            .Localize(), lampControlChild.Name), this.Name);
                            }
                        }
                        else
                        {
                            InterpolatedStartWave = first ? maxMin : System.Math.Min(maxMin, InterpolatedStartWave);
                            InterpolatedEndWave = first ? minMax : System.Math.Max(minMax, InterpolatedEndWave);
                            first = false;
                        }
                    }
                }
            }
            else
            {
                // Without a known range, the overlap is rounded inward to multiples of 10.
                // Example: an overlap of 401.2 to 1003.7 gives end floor 1003 → 1000 and start
                // ceiling 402 → (402+9)/10*10 = 410. An exact 400 stays 400.
                var minMaxInt = (int)System.Math.Floor(minMax);
                InterpolatedEndWave = (minMaxInt / 10) * 10;
                minMaxInt = (int)System.Math.Ceiling(maxMin);
                InterpolatedStartWave = ((minMaxInt + 9) / 10) * 10;
            }
            InterpolatedStepWidth = stepWidth;
        }



        /// <summary>
        /// Counts each list, treating null as empty, and enforces the count rules between
        /// reflection, transmission and bypass. Emission is only counted.
        /// </summary>
        private void CheckChannelValidity(List<int> reflectionIndexes, List<int> transmissionIndexes, List<int> bypassIndexes, List<int> emissionIndexes, out int rIndexes, out int tIndexes, out int bIndexes, out int eIndexes)
        {
            // used indexes
            rIndexes = reflectionIndexes != null ? reflectionIndexes.Count : 0;
            tIndexes = transmissionIndexes != null ? transmissionIndexes.Count : 0;
            bIndexes = bypassIndexes != null ? bypassIndexes.Count : 0;
            eIndexes = emissionIndexes != null ? emissionIndexes.Count : 0;


            // At least one result channel (R or T) and one bypass channel must exist (so "Bypass only" is possible as a R/T)
            if ((rIndexes > 0 && tIndexes > 0))
            {
                // With reflection, transmission and bypass all present, R and T must each equal
                // the bypass count; for example 2/2/1 throws. A valid set switches interpolation
                // and auto-detect on, because R and T may cover different ranges. With R and T but
                // no bypass, nothing is checked.
                if (bIndexes > 0)
                {
                    // Must have same number of R, T and B
                    if (rIndexes != bIndexes || tIndexes != bIndexes)
                    {
                        throw new ComposableException(UniqueID, $"Number of spectrum sources differs (Transmission/Reflection/Bypass = {tIndexes}/{rIndexes}/{bIndexes})", Name);
                    }
                    else
                    {
                        // Special case R + T spectra: Interpolation required because of possibly different range (default interpolation (500-1100nm, steps 2nm))
                        if (!UseInterpolatedResultWavelengths)
                        {
                            UseInterpolatedResultWavelengths = true;
                            InterpolatedWaveAutoDetect = true;
                        }

                    }
                }
            }
            else
            {
                // alternative: Allow just bypass measurement => trans and refl=bypass
                if (bIndexes > 0)
                {
                    // At most one of R and T is present here. A present one must match the bypass
                    // count, and bypass alone is accepted.
                    if (rIndexes > 0 && rIndexes != bIndexes)
                    {
                        throw new ComposableException(UniqueID, $"Number of spectrum sources differs (Reflection/Bypass = {rIndexes}/{bIndexes})", Name);
                    }
                    if (tIndexes > 0 && bIndexes != tIndexes)
                    {
                        throw new ComposableException(UniqueID, $"Number of spectrum sources differs (Transmission/Bypass = {tIndexes}/{bIndexes})", Name);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the counts, optionally builds the interpolation grid, then initializes each
        /// channel group or resets it when it has no sources. sampleWaves ends as reflection's
        /// merged waves if reflection exists, else transmission's, else the interpolation grid, or
        /// null.
        /// </summary>
        private void PrepareWavelengthsAndMerging(List<int> reflectionIndexes, List<int> transmissionIndexes, List<int> bypassIndexes, List<int> emissionIndexes, double[] mergeWave, out double[] sampleWaves)
        {
            CheckChannelValidity(reflectionIndexes, transmissionIndexes, bypassIndexes, emissionIndexes, out var rIndexes, out var tIndexes, out var bIndexes, out var eIndexes);
            sampleWaves = null;

            // Determine respective wavelength ranges of each spectrum 
            var minMaxR = GetMaxRange(SpectrumSources, reflectionIndexes);
            var minMaxT = GetMaxRange(SpectrumSources, transmissionIndexes);
            var minMaxB = GetMaxRange(SpectrumSources, bypassIndexes);
            var minMaxE = GetMaxRange(SpectrumSources, emissionIndexes);

            //  verify wavelength ranges and determine wavelength shift !!!
            if (UseInterpolatedResultWavelengths)
            {
                // Null entries from absent types are skipped by the checks below.
                var maxRange = new[] { minMaxR, minMaxT, minMaxB, minMaxE };

                // AUTO mode
                if (InterpolatedWaveAutoDetect)
                {
                    var cooledNir = SpectrumSources.Any(ss => ss.Module.IsCooledNir);
                    AutoDetectInterpolationParameter(maxRange, cooledNir);
                }

                // Start and end are ordered before the coverage check, so the check also works
                // when they are given reversed.
                var minI = System.Math.Min(InterpolatedStartWave, InterpolatedEndWave);
                var maxI = System.Math.Max(InterpolatedStartWave, InterpolatedEndWave);

                //
                // Check that defined interpolation WaveRange is within wave range of all spectrums
                //
                foreach (var wave in maxRange.Where(wave => wave != null && wave.Length != 0))
                {
                    // Each present type's range must cover the whole interpolation range within
                    // 0.00001. For example, a source starting at 500.5 against a start of 500
                    // throws the localized range error.
                    if (((wave[0] - minI) > 0.00001)
                        || ((maxI - wave[wave.Length - 1]) > 0.00001))
                    {
                        var message = string.Format("InterpolationRangeError".Localize(), minI, maxI, wave[0], wave[wave.Length - 1]);
                        throw new ComposableException(UniqueID, message, Name);
                    }
                }
                //
                // Create WaveArray for interpolation of sample measurements
                //
                var currentWave = InterpolatedStartWave;
                // A zero step would make the point count undefined, so it is rejected before the
                // division.
                if (InterpolatedStepWidth == 0)
                {
                    throw new ComposableException(UniqueID, "Step width of 0 is not allowed", Name);
                }
                // Convert.ToInt32 rounds to the nearest integer, and cnt must be between 0 and
                // 50000. Example: 500 to 1100 with step 2 gives 300, hence 301 points: 500, 502, …
                // 1100.
                var cnt = Convert.ToInt32((InterpolatedEndWave - InterpolatedStartWave) / InterpolatedStepWidth);
                if (cnt < 0)
                {
                    throw new ComposableException(UniqueID, string.Format("Inconsistent interpolation values ({0} - {1} with step width {2})", InterpolatedStartWave, InterpolatedEndWave, InterpolatedStepWidth), Name);
                }
                if (cnt > 50000)
                {
                    throw new ComposableException(UniqueID, string.Format("Not supported interpolation values ({0} - {1} with step width {2})", InterpolatedStartWave, InterpolatedEndWave, InterpolatedStepWidth), Name);
                }
                sampleWaves = new double[cnt + 1];
                for (var i = 0; i < sampleWaves.Length; i++)
                {
                    sampleWaves[i] = currentWave;
                    currentWave = currentWave + InterpolatedStepWidth;
                }
            }
            // Warn if bypass has different wavelength range than result channels
            else if (bIndexes > 0)
            {
                // Without interpolation, the bypass range is expected to span the reflection and
                // transmission ranges. A gap is only logged as a warning.
                if (rIndexes > 0)
                {
                    // Check if bypass is different from reflection
                    if ((minMaxR[0] < minMaxB[0] || minMaxR[minMaxR.Length - 1] > minMaxB[minMaxB.Length - 1]))
                    {
                        Logger.Warning($"{Name}: Bypass does not cover all wavelengths of reflection range");
                    }
                }
                if (tIndexes > 0)
                {
                    // Check if bypass is different from transmission
                    if ((minMaxT[0] < minMaxB[0] || minMaxT[minMaxT.Length - 1] > minMaxB[minMaxB.Length - 1]))
                    {
                        Logger.Warning($"{Name}: Bypass does not cover all wavelengths of transmission range");
                    }
                }
            }

            // The unit itself is passed as interpolation settings when it implements
            // IInterpolationSettings, otherwise null.
            var ipol = this as IInterpolationSettings;
            var interpolatedWaves = sampleWaves;

            // Reflection is initialized first, so its merged waves can serve as the sample waves
            // and as the source of destination info for the other groups.
            if (rIndexes > 0)
            {
                ReflectionChannels.Init(reflectionIndexes, SpectrumSources, mergeWave, UseInterpolatedResultWavelengths, MaxAllowedWavelengthShift,
                    MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig, interpolatedWaves, ipol);
                sampleWaves = ReflectionChannels.MergedWaves;
            }
            else
            {
                ReflectionChannels.Reset();
            }

            if (tIndexes > 0)
            {
                TransmissionChannels.Init(transmissionIndexes, SpectrumSources, mergeWave, UseInterpolatedResultWavelengths, MaxAllowedWavelengthShift,
                    MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig, interpolatedWaves, ipol);
                // Transmission supplies the sample waves only when there is no reflection. With
                // both present and an interpolation grid, it copies its destination info from
                // reflection.
                if (rIndexes == 0)
                {
                    sampleWaves = TransmissionChannels.MergedWaves;
                }
                else if (interpolatedWaves != null)
                { 
                    // Copy other calibration info in order to compare file names?
                    TransmissionChannels.GetDestinationInfoFrom(ReflectionChannels);
                }
            }
            else
            {
                TransmissionChannels.Reset();
            }

            if (eIndexes > 0)
            {
                EmissionChannels.Init(emissionIndexes, SpectrumSources, mergeWave, UseInterpolatedResultWavelengths, MaxAllowedWavelengthShift,
                    MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig, interpolatedWaves, ipol);
                if (eIndexes == 0)
                {
                    sampleWaves = TransmissionChannels.MergedWaves;
                }
                else if (interpolatedWaves != null)
                { 
                    // Copy other calibration info in order to compare file names?
                    EmissionChannels.GetDestinationInfoFrom(EmissionChannels);
                }
            }
            else
            {
                EmissionChannels.Reset();
            }

            // Bypass is initialized only alongside reflection or transmission. With interpolation,
            // it copies destination info from reflection, or from transmission when there is no
            // reflection. Bypass sources without either group are reset.
            if (bIndexes > 0)
            {
                if (rIndexes > 0 || tIndexes > 0)
                {
                    BypassChannels.Init(bypassIndexes, SpectrumSources, mergeWave, UseInterpolatedResultWavelengths, MaxAllowedWavelengthShift,
                        MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig, interpolatedWaves, ipol);
                    if (interpolatedWaves != null)
                    {
                        // Copy other calibration info in order to compare file names?
                        var src = rIndexes > 0 ? ReflectionChannels : (tIndexes > 0 ? TransmissionChannels : null);
                        BypassChannels.GetDestinationInfoFrom(src);
                    }
                }
                else
                {
                    BypassChannels.Reset();
                }
            }
            else
            {
                BypassChannels.Reset();
            }


        }


        //
        //  Find matching wave range that fits for all given spectrum sources by returning the index in WaveRangeMatrix[x,0]
        //
        private static int AutoRangeDetect(ref double minWave, ref double maxWave, ref double stepWidth, bool cooledNir)
        {
            // LIT is complicated by having different ranges for the same module depending on lamp
            // SC is weird because it only goes up to 1100 no matter if you have an SC-NIR or one of the WR-NIR
            // Then there are variants, that dont go as low with minWave because they are cooled and
            // have long integration times

            var rangeIndex = AutoWaveRangeDetection.FindWaveRange(minWave, maxWave);
            // A negative index means no configured range fits, and the ref values are then left
            // unchanged. Otherwise the module range for that index replaces minWave, maxWave and
            // stepWidth, chosen by the cooled-NIR flag.
            if (rangeIndex < 0)
            {
                return -1;
            }
            AutoWaveRangeDetection.GetModulesRange(rangeIndex, out minWave, out maxWave, out stepWidth, cooledNir);
            return rangeIndex;
        }


        /// <summary>
        /// Get lamperrange from component class (e.g. Lit, Sc). See <see cref="ILampControl.AutoRangeDetect"/>
        /// 
        /// </summary>
        /// <param name="rangeIndex">the index of the currently selected range</param>
        /// <param name="minWave">the start of the range</param>
        /// <param name="maxWave">the end of the range</param>
        /// <param name="cooledNir">are we using cooled NIR modules</param>
        protected virtual bool AutoRangeDetectLampSpecial(int rangeIndex, ref double minWave, ref double maxWave, bool cooledNir)
        {
            // The base unit has no special lamp handling. Returning false makes the caller query
            // the connected lamp children instead.
            return false;
        }

        /// <summary>
        /// use the LockObject of the parent device for reading the device
        /// </summary>
        private void LockReadingToParentDevice()
	    {
	        // Without a parent device the current lock object is kept. With one, readings are
	        // guarded by the parent's MeasurementLockObject.
	        if(ParentDevice != null)
	        {
	            ExecuteReadingInternalLockObject = ParentDevice.MeasurementLockObject;
	        }
        }
        #endregion

    }
}
