/*
 * Takes each spectrum source's raw spectrum for the current measurement mode, stores it in that
 * source's compensation buffer for the mode, picks dark spectra for the buffers, applies the
 * requested compensations and adds the outputs to a ChannelScan. It then merges the per-source
 * processed spectra into combined bypass, reflection, transmission and emission spectra.
 * CompensateSpectrumSourcesAndAddResults walks the sources in index order and calls
 * ApplyCompensationAndAddToResults for each source that supplies a spectrum.
 * MergeSpectrumSourcesAndAddResults runs MergeSpectrumSources4Behaviour for the given mode and,
 * after a sample measurement, again for reference modes without collecting results. All steps
 * share the per-source compensation buffers, the result channels' merged buffers, the per-type
 * ignore flags and each source's Result, and they rely on SpectrumSources and
 * _compensationInfo.SpectrumSourceCompensationList using the same index order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
    {

        #region Merge Spectrum Sources and calculate netto values Helper

        /// <summary>
        /// Applies compensations as specified in RequestedCompensation (or ResultModeForReferences depending on
        /// SpectrumSourceOperationBehavior) spectrum as well as requesting compensation on noise correction spectrum
        /// stored in _compensationInfo.ReferenceSpectrumSourceCompensation by...
        /// - measuring it
        /// - using buffered results or
        /// - making use of frozen noise correction if enabled by RequestedCompensations flags
        /// </summary>
        /// <returns> sample spectrum behaviour option </returns>
        protected virtual SpectralOperationBehavior CompensateSpectrumSourcesAndAddResults(
            ChannelScan allRequestedResults,
            out ModuleCompensationFlags requestedCompensations,
            out ModuleResultFlags resultMode)
        {
            // Holds the mode of the last source that supplied a spectrum; it starts as
            // OperationBehaviour, is carried from one loop pass to the next and is returned at the
            // end.
            SpectralOperationBehavior spectrumSourceOperationBehavior;

            // Defaults for the out values; each source that supplies a spectrum overwrites them,
            // so the last such source decides, and if no source supplies one the sample-mode
            // settings stay.
            requestedCompensations = RequestedCompensations;
            resultMode = ResultMode;

            // A null result collection is rejected before any buffer or source Result is changed.
            if (allRequestedResults == null)
            {
                throw new ProgrammableChannelException(UniqueID, "internal error CompensateSpectrumSourcesAndAddResults".Localize(), Name);
            }
            spectrumSourceOperationBehavior = OperationBehaviour;

            // One distance is taken from the request and stamped onto every spectrum kept below;
            // when it has no value, the spectra keep their own distance.
            int? distance = GetFirstDistance(allRequestedResults);
            // One timestamp serves every source, so all refresh-age checks in this pass compare
            // against the same instant.
            DateTime utcNow = CalrefenDateTime.UtcNow;

            // The index addresses SpectrumSources and the compensation list together, so the
            // compensation list must be at least as long and in the same order.
            for (int refSpSoIndex = 0; refSpSoIndex < SpectrumSources.Count; refSpSoIndex++)
            {
                SpectrumSourceCompensation soCompensation = _compensationInfo.SpectrumSourceCompensationList[refSpSoIndex];
                ISpectrumSource soComponent = soCompensation.SpectrumSource;
                //Unfortunatley this is a very special surroundings. When behavior is "Internal Reference" then, all other spectrum sources just have to do nothing (don't have to determine dark spectra, else to request internal maximum reference).
                //This leads to the following handling: were you should determine interpolation parameters and the bypass should request the internal Maximum refences, so this cases have to be handled explicit.

                ModuleCompensationBuffer buffer;
                Spectrum rawspectrum = null;

                // Since && binds tighter than ||, each line is a pair of source type and its
                // ignore flag; a source whose type is ignored adds nothing and leaves its buffers
                // as they are.
                if (soComponent.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass ||
                    soComponent.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR ||
                    soComponent.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT ||
                    soComponent.SpectralType == SpectralMeasurementChannelType.Emission && _ignoreE)
                {
                    continue;
                }


                // When the source is not measured in this mode, only a bypass source that needs an
                // internal maximum reference gets a substitute spectrum; every other case skips
                // the source.
                if (soComponent.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(OperationBehaviour))
                {
                    // Without an internal maximum reference requirement the source is skipped; a
                    // warning is logged only for maximum, minimum and dark reference modes, not
                    // for sample mode.
                    if (false == RequiresInternalMaximumReference)
                    {
                        //Warn only when dark or external references are skipped for this spectrum source
                        if (OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour
                            || OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour
                            || OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                        {
                            Logger.Warning(string.Format("Measuring of {0} for {1} not activated", OperationBehaviour, soComponent.Name));
                        }
                        continue;
                    }
                    else if (soComponent.SpectralType != SpectralMeasurementChannelType.Bypass || OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                    {
                        continue; // NOTE: else we get into troubles with the internal extern dark reference
                    }

                    // The bypass substitute comes from the buffer holding the internal maximum
                    // reference.
                    buffer = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);

                    // An empty string means the internal reference passed both checks below.
                    string lastCheck = string.Empty;
                    
                    if (buffer.IsEmpty)
                    {
                        lastCheck = "Please measure internal maximum reference before.".Localize();
                    }
                    else if( System.Math.Abs(buffer.LastIntegrationTimeMs - soComponent.IntegrationTimeMs) > MaxAllowedIntegTimeDifference)
                    {
                        lastCheck = string.Format("Please refresh internal maximum reference (integration time has changed from {0} to {1} ms).".Localize(),
                                                  buffer.LastIntegrationTimeMs, soComponent.IntegrationTimeMs);
                    }

                    if( false == string.IsNullOrEmpty( lastCheck) )
                    {
                        // In maximum or minimum reference mode a failed check clears this mode's
                        // buffer and skips the source; in any other mode, such as sample mode, it
                        // throws with the message.
                        if (OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour
                            || OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        {
                            soCompensation.GetCompensationBuffer(OperationBehaviour).SetSpectrum(null);
                            continue;
                        }
                        else
                        {
                            throw new MissingInternalMaximumReferenceException(UniqueID, lastCheck, Name);
                        }
                    }
                    
                    ModuleCompensationBuffer refSpBuffer;
                    // In sample mode only empty maximum and minimum reference buffers are seeded
                    // from the internal reference, so existing references are kept; in either
                    // reference mode the matching buffer is always overwritten from it.
                    if (OperationBehaviour == SpectralOperationBehavior.SampleMeasurementBehaviour)
                    {
                        refSpBuffer = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                        if (refSpBuffer.IsEmpty)
                        {
                            refSpBuffer.CloneRawData(buffer);
                        }

                        refSpBuffer = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                        if (refSpBuffer.IsEmpty)
                        {
                            refSpBuffer.CloneRawData(buffer);
                        }
                    }
                    else if (OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        refSpBuffer = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                        refSpBuffer.CloneRawData(buffer);
                    }
                    else if (OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                    {
                        refSpBuffer = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                        refSpBuffer.CloneRawData(buffer);
                    }

                    // The age check compares the shared utcNow with the raw spectrum's stamp
                    // converted to UTC, using the internal-reference limits from
                    // ReferenceVerification.
                    var refSpTime = buffer.StampOfRaw.ToUniversalTime();
                    buffer.CheckMaxRefreshTime(utcNow,
                                                refSpTime,
                                                _compensationInfo.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference,
                                                _compensationInfo.ReferenceVerification.DefermentPeriodForInternalReference,
                                                SpectralStatusFlags.Unsafe_General);

                    // The substitute spectrum is labelled with the current mode, and invalid and
                    // unsafe flags recorded under the internal-maximum mode are moved to the
                    // current mode, before it is published as the bypass source's Result.
                    rawspectrum = buffer.RawSpectrum;

                    rawspectrum.ExtendedInfo.OperationBehaviour = OperationBehaviour;
                    rawspectrum.ExtendedInfo.InvalidFlags.MoveFlags(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, OperationBehaviour);
                    rawspectrum.ExtendedInfo.UnsafeFlags.MoveFlags(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, OperationBehaviour);

                    (soComponent as SpectralSpectrumSource).Result = new SpectralChannelData(soComponent.UniqueID, soComponent.Name, rawspectrum);
                }
                else if (null != soComponent.Result)
                {
                    // A source measured normally supplies its Result data; a source without a
                    // Result leaves rawspectrum null and is skipped just below.
                    rawspectrum = soComponent.Result.Data;
                }

                if (null == rawspectrum)
                {
                    continue;
                }

                // The request distance overwrites the spectrum's distance only when one was found.
                if (distance.HasValue)
                {
                    rawspectrum.ExtendedInfo.DistanceInMm = distance;
                }

                // A spectrum still labelled as internal maximum reference leaves the tracked mode
                // unchanged; otherwise the spectrum's own mode selects the settings and buffer
                // below.
                if (rawspectrum.ExtendedInfo.OperationBehaviour != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                {
                    spectrumSourceOperationBehavior = rawspectrum.ExtendedInfo.OperationBehaviour;
                }
                // With the switch set, a transmission spectrum labelled as minimum reference is
                // relabelled as maximum and the reverse; the tracked mode is not swapped, so the
                // buffer chosen below still follows the original mode, e.g. a minimum-reference
                // transmission spectrum goes into the minimum buffer while carrying the maximum
                // label.
                if (soComponent.SpectralType == SpectralMeasurementChannelType.Transmission && SwitchExternalMinAndMaxRefForTransmission)
                {
                    if( spectrumSourceOperationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        rawspectrum.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                    }
                    else if (spectrumSourceOperationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                    {
                        rawspectrum.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }
                }

                // Sample mode uses the sample compensation and result settings; every other mode
                // uses the settings for references.
                requestedCompensations = spectrumSourceOperationBehavior == SpectralOperationBehavior.SampleMeasurementBehaviour ? RequestedCompensations : RequestedCompensationsForReferences;
                resultMode = spectrumSourceOperationBehavior == SpectralOperationBehavior.SampleMeasurementBehaviour ? ResultMode : ResultModeForReferences;

                var behaviour = spectrumSourceOperationBehavior;

                // The spectrum is stored in this source's buffer for the tracked mode before any
                // dark evaluation reads it.
                buffer = soCompensation.GetCompensationBuffer(behaviour);
                buffer.SetSpectrum(rawspectrum);

                // These three switches are read from RequestedCompensations, not from the per-mode
                // requestedCompensations chosen above.
                bool nettoCompensation = (RequestedCompensations & ModuleCompensationFlags.NettoSignal) != ModuleCompensationFlags.None;
                bool interpolFlatAreasStepActive = (RequestedCompensations & ModuleCompensationFlags.InterpolateFlatAreas) != ModuleCompensationFlags.None;
                bool useInternalMaximumReference = AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);

                // The null-conditional operator yields null when the source has no dark buffer,
                // which skips the dark evaluation block below.
                var lastDark = soCompensation.GetCompensationBuffer(SpectralOperationBehavior.DarkMeasurementBehaviour)?.RawSpectrum;

                // Examination not on noise correction spectra belonging to sample spectrum
                if (behaviour != SpectralOperationBehavior.DarkMeasurementBehaviour && lastDark != null)
                {
                    // A new sample or internal-maximum spectrum makes both reference buffers that
                    // hold data re-evaluate their dark against it; after that the current buffer
                    // itself is evaluated.
                    if (behaviour == SpectralOperationBehavior.SampleMeasurementBehaviour || behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    {
                        if (false == soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour).IsEmpty)
                        {
                            EvaluateBestDark(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, behaviour, soCompensation, lastDark,
                                nettoCompensation, interpolFlatAreasStepActive, useInternalMaximumReference);
                        }
                        if (false == soCompensation.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour).IsEmpty)
                        {
                            EvaluateBestDark(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, behaviour, soCompensation, lastDark,
                                nettoCompensation, interpolFlatAreasStepActive, useInternalMaximumReference);
                        }
                    }

                    EvaluateBestDark(behaviour, behaviour, soCompensation, lastDark, nettoCompensation, interpolFlatAreasStepActive, useInternalMaximumReference);
                }

                // Compensation is applied and results added once for each source that supplied a
                // spectrum, dark measurements included.
                ApplyCompensationAndAddToResults(behaviour, allRequestedResults, soCompensation, buffer, resultMode, requestedCompensations, refSpSoIndex);


                // For the bypass it's necessary to take care on the fact, that explicit the internalMinRef and explicit internalMaxRef options are not expliciately measured.
                // Therefore the buffered dark is used, so it must be set rawData
                if (behaviour != SpectralOperationBehavior.SampleMeasurementBehaviour && useInternalMaximumReference && soCompensation.IsBypass)
                {
                    //Find for which we measure the internalMaxRef
                    var refSpInfo = _compensationInfo.SpectrumSourceCompensationList.Where(x => x.SpectrumSource.SpectralType != SpectralMeasurementChannelType.Bypass).ToList();
                    // With at most one non-bypass source that source is used, or null when there
                    // is none; with several, the one whose SpectralRange equals the bypass
                    // source's is used, which can also be null.
                    var sourceRefSpInfo = refSpInfo.Count <= 1 ? refSpInfo.FirstOrDefault() : refSpInfo.FirstOrDefault(x => x.SpectrumSource.SpectralRange == soComponent.SpectralRange);

                    // Both reference buffers of the bypass source are evaluated against the
                    // matched source's data, since these reference options are not measured
                    // separately for the bypass.
                    EvaluateBestInternalMax(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, soCompensation, sourceRefSpInfo);
                    EvaluateBestInternalMax(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, soCompensation, sourceRefSpInfo);
                }

                if (behaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                {
                    // Last dark should always be stored. Even if DarkNoiseIncluded flag is not set.
                    lastDark = buffer.RawSpectrum;
                    // After a dark, the sample buffer uses the requested netto and interpolation
                    // switches, while the two reference buffers always pass true for both.
                    EvaluateBestDark(SpectralOperationBehavior.SampleMeasurementBehaviour, SpectralOperationBehavior.DarkMeasurementBehaviour, soCompensation, lastDark, nettoCompensation, interpolFlatAreasStepActive, useInternalMaximumReference);
                    EvaluateBestDark(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralOperationBehavior.DarkMeasurementBehaviour, soCompensation, lastDark, true, true, useInternalMaximumReference); //Always with interpolation. Else no interpolation supported between the behaviors
                    EvaluateBestDark(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, SpectralOperationBehavior.DarkMeasurementBehaviour, soCompensation, lastDark, true, true, useInternalMaximumReference);
                } 
            }
            // Returns the mode of the last spectrum not labelled as internal maximum reference, or
            // OperationBehaviour when there was none.
            return spectrumSourceOperationBehavior;
        }


        /// <summary>
        /// Applies the requested compensations to one source buffer and adds outputs according to
        /// resultMode: Plain adds the processed spectrum only with basic compensations,
        /// CompensationStepResults always adds the processed spectrum, CompensationSteps adds one
        /// spectrum per produced step, and any other mode adds nothing.
        /// </summary>
        protected void ApplyCompensationAndAddToResults(
            SpectralOperationBehavior behaviour,
            ChannelScan allRequestedResults,            
            SpectrumSourceCompensation ssComp,
            ModuleCompensationBuffer buffer,
            ModuleResultFlags resultMode,            
            ModuleCompensationFlags requestedCompensations,            
            int ssIndex)
        {
            // Precondition: any compensation from the netto-signal set requires
            // InterpolateFlatAreas as well; otherwise it throws before the buffer is changed.
            if (( requestedCompensations &  ModuleCompensationFlags.InterpolateFlatAreas) == ModuleCompensationFlags.None)
            {
                if ((requestedCompensations & CALREFEN.Common.Extensions
                    .ModuleCompensationFlagsExtensions.CompensationsBasedOnNettoSignal) != ModuleCompensationFlags.None)
                {
                    throw new ProgrammableChannelException(UniqueID,
                        string.Format("{0} '{1}' not specified".Localize(),
                            "Compensations".Localize(), ModuleCompensationFlags.InterpolateFlatAreas.ToDescription().Localize()),
                        Name);
                }
            }

            ISpectrumSource ss = ssComp.SpectrumSource;
            // All outputs of this source are named after its spectral type and carry the source's
            // UniqueID.
            var channelName = GetResultChannelName(ss.SpectralType);
            // The list holds exactly one buffer, so the loop below runs once.
            var lstCompBuffers = new List<ModuleCompensationBuffer>
            {
                buffer
            };

            DateTime utcNow = CalrefenDateTime.UtcNow;

            // Compensation is only applied here
            foreach (var aktCompBuffer in lstCompBuffers)
            {
                // Compensation runs before any output is read, so ProcessedSpectrum and the step
                // spectra reflect this request and this timestamp.
                aktCompBuffer.Apply(requestedCompensations, behaviour, utcNow);

                // if result mode is only output of raw data    
                if ( resultMode == ModuleResultFlags.Plain)
                {
                    // Plain mode only outputs data when no flag is requested apart from
                    // BasicCompensations; otherwise nothing is added for this
                    // buffer.
                    if( (requestedCompensations & ~ModuleCompensationFlags.BasicCompensations) == ModuleCompensationFlags.None)
                    {
                        SpectralChannelData data = new SpectralChannelData(ss.UniqueID, channelName, aktCompBuffer.ProcessedSpectrum);
                        allRequestedResults.Add(data);
                    }                    
                }
                // if only compensation steps are of interest
                else if (resultMode == ModuleResultFlags.CompensationStepResults)
                {                    
                    // Only the final processed spectrum is added, regardless of which flags were
                    // requested.
                    var data = new SpectralChannelData(ss.UniqueID,channelName, aktCompBuffer.ProcessedSpectrum);
                    allRequestedResults.Add(data);
                }
                // otherwise
                else if (resultMode == ModuleResultFlags.CompensationSteps)
                {
                    // Keeps the flag values that are zero or a single bit, because x & (x - 1) is
                    // zero only for those; for example 4 & 3 = 0 is kept and 6 & 5 = 4 is dropped,
                    // and None (0) passes and stands for the raw step, while Distinct removes
                    // aliased values.
                    foreach (ModuleCompensationFlags aktStep in Enum.GetValues(typeof(ModuleCompensationFlags)).Cast<ModuleCompensationFlags>().Distinct().Where(f => ((uint)f & ((uint)f - 1)) == 0))
                    {
                        // ReservedForFutore0 never produces an output.
                        if (aktStep == ModuleCompensationFlags.ReservedForFutore0)
                        {
                            continue;
                        }

                        // A null step spectrum means this step was not produced, and nothing is
                        // added for it.
                        var resultSpectrum = aktCompBuffer.CompensationStepSpectrum(aktStep);
                        if (resultSpectrum != null)
                        {
                            // Only the raw step of a sample measurement carries the reference data
                            // and dark index, and only when SaveRawDataWithReferences is set and
                            // the source holds reference data.
                            if (SaveRawDataWithReferences && aktStep == ModuleCompensationFlags.None && behaviour == SpectralOperationBehavior.SampleMeasurementBehaviour
                                && NamedByteData.HasData(ss.ReferenceData))
                            {
                                resultSpectrum.ExtendedInfo.AdditionalProperties.Add(new Property("References_NBD", ss.ReferenceData));
                                // The index is 4 when this buffer's Dark is the same object as the
                                // minimum reference buffer's Dark, else 2 for the maximum
                                // reference buffer's, else 0; the checks compare object
                                // references, not content, and the minimum check wins when both
                                // share one object.
                                int darkindex = ReferenceEquals(ssComp.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)?.Dark, aktCompBuffer.Dark) ? 4
                                    : ReferenceEquals(ssComp.GetCompensationBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)?.Dark, aktCompBuffer.Dark) ? 2
                                    : 0;
                                resultSpectrum.ExtendedInfo.AdditionalProperties.Add(new Property("UsedDarkReferenceIndex", darkindex));
                            }

                            var data = new SpectralChannelData(ss.UniqueID, channelName, resultSpectrum);
                            allRequestedResults.Add(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the mode's compensations to every source buffer, gathers processed and
        /// interpolation-step spectra by source index, merges them per channel group, stores the
        /// merged spectra in the result channels' merged buffers and adds them to the results when
        /// allowed; a null result collection means nothing is added.
        /// </summary>
        protected void MergeSpectrumSources4Behaviour(ChannelScan allRequestedResults, SpectralOperationBehavior behaviour, bool forceMerging, 
            ModuleCompensationFlags requestedCompensations, ModuleResultFlags resultMode)
        {
            bool anyCompensation = false;
            // In internal maximum reference mode only the bypass group is merged; transmission,
            // reflection and emission stay off.
            bool maximumRefBehaviour = behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
            bool mergeT = TransmissionChannels.Count > 0 && false == maximumRefBehaviour && false == _ignoreT;
            bool mergeR = ReflectionChannels.Count > 0 && false == maximumRefBehaviour && false == _ignoreR;
            bool mergeBYPASS = BypassChannels.Count > 0 && false == _ignoreBypass;
            bool mergeE = EmissionChannels.Count > 0 && false == maximumRefBehaviour && false == _ignoreE;
            // Both arrays are indexed like SpectrumSources; skipped sources leave null entries.
            Spectrum[] rawNettos = new Spectrum[SpectrumSources.Count];
            Spectrum[] rawDarks = new Spectrum[SpectrumSources.Count];
            DateTime utcNow = CalrefenDateTime.UtcNow;

            for (int soIndex = 0; soIndex < SpectrumSources.Count; soIndex++)
            {
                SpectrumSourceCompensation soCompensation = _compensationInfo.SpectrumSourceCompensationList[soIndex];
                ISpectrumSource soComponent = soCompensation.SpectrumSource;

                // Emission sources are not skipped here; with _ignoreE set, mergeE is already
                // false, so their buffers are compensated but not merged.
                if (soComponent.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass  ||
                    soComponent.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR  ||
                    soComponent.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT)
                {
                    //The exception for EXTERNAL_GMAX_T is necessary as this is maximum reference for transmission   (DA-4632)                       
                    continue;
                }
                else if (soComponent.SpectralType == SpectralMeasurementChannelType.Transmission && behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour
                    && SwitchExternalMinAndMaxRefForTransmission)
                {
                    continue; //else we get negative spectra
                }

                // The buffer for the requested mode is used as is, including when it is empty;
                // emptiness only clears the group's merge flag below.
                ModuleCompensationBuffer buffer = soCompensation.GetCompensationBuffer(behaviour);

                SpectralMeasurementChannelType soType = SpectrumSources[soIndex].SpectralType;

                // An empty emission buffer clears mergeE; any other source falls into the last
                // branch and clears mergeBYPASS.
                if (soType == SpectralMeasurementChannelType.Transmission)
                {
                    mergeT &= !buffer.IsEmpty;
                }
                else if (soType == SpectralMeasurementChannelType.Reflection)
                {
                    mergeR &= !buffer.IsEmpty;
                }
                else if (soType == SpectralMeasurementChannelType.Emission)
                {
                    mergeE &= !buffer.IsEmpty;
                }
                else
                {
                    mergeBYPASS &= !buffer.IsEmpty;
                }

                // anyCompensation turns true when any buffer's Apply returns true, and it then
                // forces merging below.
                anyCompensation |= buffer.Apply(requestedCompensations, behaviour, utcNow);

                rawNettos[soIndex] = buffer.ProcessedSpectrum;
                // The InterpolateFlatAreas step spectrum is passed to the merges as the dark
                // array.
                rawDarks[soIndex] = buffer.CompensationStepSpectrum(ModuleCompensationFlags.InterpolateFlatAreas);
            }

            // Merging is forced when results are collected, any compensation reported true, or the
            // caller forces it.
            bool save2Results = null != allRequestedResults;
            bool merge = save2Results | anyCompensation | forceMerging;
            
            // Results are added only in CompensationSteps mode, when neither InterpolateFlatAreas
            // nor Nonlinearity is requested, or in internal maximum mode; for example, a sample
            // merge requesting Nonlinearity in Plain mode is merged but not added.
            save2Results &= ( resultMode == ModuleResultFlags.CompensationSteps 
                || ((requestedCompensations & ModuleCompensationFlags.InterpolateFlatAreas) == ModuleCompensationFlags.None
                   && (requestedCompensations & ModuleCompensationFlags.Nonlinearity) == ModuleCompensationFlags.None) 
                || maximumRefBehaviour);

            // Only the transmission merged buffer is fetched under the swapped mode, matching the
            // min/max relabelling applied to transmission spectra.
            var sampleBehaviour = behaviour;
            if (SwitchExternalMinAndMaxRefForTransmission)
            {
                if(behaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                {
                    sampleBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                }
                else if (behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                {
                    sampleBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                }
            }
            NormalizationChannelPart ncTransmission = _transmissionResultChannel.GetMergedBuffer(sampleBehaviour);
            NormalizationChannelPart ncReflection = _reflectionResultChannel.GetMergedBuffer(behaviour);
            NormalizationChannelPart ncEmission = _emissionResultChannel.GetMergedBuffer(behaviour);

            // Only if nothing else was called sample spectra are interesting for client -> to show what are sample results
            if (!merge && mergeT)
            {
                if (null != ncTransmission.Sample && 0 == (ncTransmission.Sample.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.InterpolateFlatAreas))
                {
                    merge = true;
                }
                if (null != ncTransmission.Bypass && 0 == (ncTransmission.Bypass.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.InterpolateFlatAreas))
                {
                    merge = true;
                }
            }

            if (!merge && mergeR)
            {
                if (null != ncReflection.Sample && 0 == (ncReflection.Sample.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.InterpolateFlatAreas))
                {
                    merge = true;
                }
                if (null != ncReflection.Bypass && 0 == (ncReflection.Bypass.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.InterpolateFlatAreas))
                {
                    merge = true;
                }
            }

            if (!merge && mergeE && null != ncEmission.Sample && 0 == (ncEmission.Sample.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.InterpolateFlatAreas))
            {
                merge = true;
            }

            if (merge)
            {
                // Wavelength-trace merging needs both ApplyWaveTrace and a requested
                // WavelengthShift.
                bool waveTraceMerge = ApplyWaveTrace && 0 != (requestedCompensations & ModuleCompensationFlags.WavelengthShift);

                // Each group's wavelength tolerances are refreshed right before that group merges,
                // so current tolerance settings apply.
                if( mergeBYPASS )
                {
                    BypassChannels.RefreshWaveTraceTolerances(MaxAllowedWavelengthShift, MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig);
                }

                // The misfit out value is not used here.
                Spectrum spec = mergeBYPASS ? BypassChannels.MergeAndCheckInterpolatedNetto(rawNettos, rawDarks, waveTraceMerge, out bool wavetraceMisFit) : null;
                if (null != spec && save2Results)
                {
                    allRequestedResults.Add(new SpectralChannelData(UniqueID, GetResultChannelName(SpectralMeasurementChannelType.Bypass), spec));
                }
                // The merged bypass is attached to reflection and transmission only when
                // configured and never to emission; these slots are assigned even when spec is
                // null, which clears an earlier bypass.
                ncReflection.Bypass = _useBypassForReflection ? spec : null;
                ncTransmission.Bypass = _useBypassForTransmission ? spec : null;
                ncEmission.Bypass = null;



                if ( mergeR )
                {
                    ReflectionChannels.RefreshWaveTraceTolerances(MaxAllowedWavelengthShift, MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig);
                }

                spec = mergeR ? ReflectionChannels.MergeAndCheckInterpolatedNetto(rawNettos, rawDarks, waveTraceMerge, out bool wavetraceMisFitR) : null;
                if (null != spec && save2Results)
                {
                    allRequestedResults.Add(new SpectralChannelData(UniqueID, GetResultChannelName(SpectralMeasurementChannelType.Reflection), spec));
                }
                // The reflection sample slot is overwritten on each merge, with null when
                // reflection was not merged.
                ncReflection.Sample = spec;

                if (mergeT)
                {
                    TransmissionChannels.RefreshWaveTraceTolerances(MaxAllowedWavelengthShift, MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig);
                }

                spec = mergeT ? TransmissionChannels.MergeAndCheckInterpolatedNetto(rawNettos, rawDarks, waveTraceMerge, out bool wavetraceMisFitT) : null;
                if (null != spec && save2Results)
                {
                    allRequestedResults.Add(new SpectralChannelData(UniqueID, GetResultChannelName(SpectralMeasurementChannelType.Transmission), spec));
                }
                // Same as reflection: the transmission sample slot becomes null when transmission
                // was not merged.
                ncTransmission.Sample = spec;

                if (mergeE)
                {
                    EmissionChannels.RefreshWaveTraceTolerances(MaxAllowedWavelengthShift, MaxAllowedWavelengthExtrapolation, CheckWavelengthToleranceOrig);
                }

                spec = mergeE ? EmissionChannels.MergeAndCheckInterpolatedNetto(rawNettos, rawDarks, waveTraceMerge, out bool wavetraceMisFitE) : null;
                if (null != spec && save2Results)
                {
                    allRequestedResults.Add(new SpectralChannelData(UniqueID, GetResultChannelName(SpectralMeasurementChannelType.Emission), spec));
                }
                // The emission sample slot follows the same rule and ends the merge sequence.
                ncEmission.Sample = spec;
            }
        }

        
        ///<inheritdoc/>
        protected virtual void MergeSpectrumSourcesAndAddResults(ChannelScan allRequestedResults, SpectralOperationBehavior behaviour,
            ModuleCompensationFlags requestedCompensations, ModuleResultFlags resultMode)
        {
            // Rejects a null result collection before any buffer is compensated.
            if (allRequestedResults == null)
            {
                throw new ProgrammableChannelException(UniqueID, "internal error MergeSpectrumSourcesAndAddResults".Localize(), Name);
            }

            // Special case for this driver as we don't have really a 2nd operation behaviour. Result is calculated after the measurement result.
            // Force calculation always, if a any measurement has been performed. Therefore we call it with false.
            MergeSpectrumSources4Behaviour(allRequestedResults, behaviour, false, requestedCompensations, resultMode);

            // After a sample merge, the reference merged buffers are refreshed as well, with a
            // null result collection so they add nothing to the results.
            if (SpectralOperationBehavior.SampleMeasurementBehaviour == behaviour)
            {
                // The internal maximum pass merges only the bypass group, as set at the start of
                // MergeSpectrumSources4Behaviour.
                if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                {
                    MergeSpectrumSources4Behaviour(null, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, false, requestedCompensations, resultMode);
                }

                // This compares the flag values numerically, so any combination with a value at
                // least that of Nonlinearity qualifies, not only those containing that
                // bit.
                if( requestedCompensations >= ModuleCompensationFlags.Nonlinearity)
                {
                    // make sure at least linearized trace merges have done as well. This can't be done as long as GMin & GMax aren't measured consecutively. 
                    // [0106776] When measuring remainder merge state within next call of calculation the last call on GMIN gets lost.
                    MergeSpectrumSources4Behaviour(null, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, false, requestedCompensations, resultMode);
                    // The maximum reference pass runs before the minimum one, and the minimum pass
                    // only when that mode is available.
                    if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
                    {
                        MergeSpectrumSources4Behaviour(null, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, false, requestedCompensations, resultMode);
                    }
                }
            }
        }

        #endregion
    }
}
