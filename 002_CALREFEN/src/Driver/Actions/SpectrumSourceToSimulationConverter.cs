/*
 * Converts a spectrum source and, for SpectralSpectrumSource, its spectral module. Other
 * composables go to the base child converter. If the module is not simulated yet, the sample
 * history and stored references are collected and handed to
 * SpectralModuleToSimulationConverter.ConvertToFileModule. The result is linked in place of the
 * module, and missing averages and integration times are filled from the references. Without any
 * data, the module goes through the context's default simulation instead. In every
 * SpectralSpectrumSource case, the children are replaced last while the operation behaviour
 * mapping is preserved.
 */
using System;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Actions
{
    [ComposableToSimulationConverter(ComposableKind.SpectrumSource)]
    public class SpectrumSourceToSimulationConverter : ChildComposablesToSimulationConverter
    {
        public override IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            var parentSs = composable as SpectralSpectrumSource;

            if (parentSs == null)
            {
                return base.ConvertToSimulation(composable, context);
            }

            // Modules are left out here because the module is converted separately below, with the
            // source's data.
            context.EnsureSimulatedComposables(composable.GetChildComponents().Where(x => !(x is ISpectralModule)));
            if (!context.IsSimulation(parentSs.Module)) // already converted
            {
                var parentMeasurementUnit = composable.FindParentComponentsOfTypeRecursive<SpectralMeasurementUnitBase>().ToList()
                    .FirstOrDefault();

                // A source counts as bypass when its measurement unit offers the internal maximum
                // reference behaviour; without a unit it is never bypass.
                var isBypass = parentMeasurementUnit != null
                    ? parentMeasurementUnit.AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    : false;

                // For each recorded sample measurement, this takes the entry whose SourceID
                // matches this source's UniqueID, or null. The list therefore has one slot per
                // history entry, and it is null when there is no unit or no history.
                var spectrumSourceHistory = parentMeasurementUnit?.GetSampleMeasurementHistory()
                    ?.Select(x => x.FirstOrDefault(y => y.SourceID == parentSs.UniqueID))
                    .ToList();

                var hasSpectrumSources = spectrumSourceHistory != null && spectrumSourceHistory.Any(x => x != null);

                var hasReferences = GetReferencesAsSpectra(parentSs, out var references);
                // Only bypass sources keep the internal max reference. If it was the only
                // reference, hasReferences becomes false.
                if (!isBypass && hasReferences)
                {
                    references[(int) ReferenceBufferIndex.MaxRefInt] =
                        null; // remove maxint reference
                    hasReferences = references.Any(x => x != null);
                }

                if (hasSpectrumSources || hasReferences)
                {
                    Spectrum[] sampleReference = null;
                    // For a bypass sample channel, the references of another channel with the same
                    // spectral range act as sample references for the best-fit choice in
                    // ConvertToFileModule.
                    if (isBypass && parentSs.SpectralType == SpectralMeasurementChannelType.Sample)
                    {
                        var referenceSs = parentMeasurementUnit.SpectrumSources
                            .Where(x => x.SpectralType != SpectralMeasurementChannelType.Sample &&
                                        x.SpectralRange == parentSs.SpectralRange).FirstOrDefault();

                        if (referenceSs != null)
                        {
                            GetReferencesAsSpectra(referenceSs, out sampleReference);
                        }
                    }

                    parentSs.Module.Name = parentSs.Name;
                    parentSs.Module.SpectralType = parentSs.SpectralType;

                    // For example, "SS 2" becomes "SM 2": Substring(2) keeps the space.
                    if (parentSs.Module.Name.StartsWith("SS "))
                    {
                        parentSs.Module.Name = "SM" + parentSs.Module.Name.Substring(2);
                    }

                    context.EnsureSimulatedComposables(parentSs.Module.GetChildComponents());

                    var simModule = SpectralModuleToSimulationConverter.ConvertToFileModule(parentSs.Module,
                        spectrumSourceHistory,
                        references, sampleReference, context);
                    // The file module takes the original module's place under this source.
                    composable.ReplaceLink(parentSs.Module, simModule);

                    // Without history, the new module is initialised once and, if Init succeeds,
                    // released again. Any exception is swallowed so that the conversion still
                    // finishes.
                    if (!hasSpectrumSources)
                    {
                        try
                        {
                            var ss = (ISpectralModule) simModule;
                            ss.SpectralType = parentSs.SpectralType;

                            if (ss.Init())
                            {
                                ss.DeInit();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Only values that are still unset are filled. Reference parameters come from
                    // the external max, else the external min. Sample parameters are looked up in
                    // the order dark, internal max, external max, external min.
                    if (hasReferences)
                    {
                        var ss = parentSs;
                        if (!parentSs.ReferenceMeasurementAverage.HasValue)
                        {
                            parentSs.ReferenceMeasurementAverage = GetAverage(references, true);
                        }

                        if (!parentSs.SampleMeasurementAverage.HasValue)
                        {
                            parentSs.SampleMeasurementAverage = GetAverage(references, false);
                        }

                        if (!parentSs.ReferenceMeasurementModuleIntegrationTimeMs.HasValue)
                        {
                            double? integTimeMs = GetIntegrationTimeMs(references, true);
                            if (integTimeMs != null)
                            {
                                // The integration time read from the metadata passes through
                                // GetIntegFlash before it is stored.
                                var integFlash = ss.GetIntegFlash(integTimeMs.Value);
                                parentSs.ReferenceMeasurementModuleIntegrationTimeMs = integFlash;
                            }
                        }

                        if (!parentSs.SampleMeasurementModuleIntegrationTimeMs.HasValue)
                        {
                            double? integTimeMs = GetIntegrationTimeMs(references, false);
                            if (integTimeMs != null)
                            {
                                var integFlash = ss.GetIntegFlash(integTimeMs.Value);
                                parentSs.SampleMeasurementModuleIntegrationTimeMs = integFlash;
                            }
                        }
                    }
                } else  {
                    context.GetOrCreateSimulatedComposable(parentSs.Module);
                }
            }

            // The mapping is deep-cloned before ReplaceChildren and assigned back afterwards, so
            // after this method it holds the same value it had before the replacement.
            var referenceMeasurementControllers = parentSs.OperationBehaviourMapping.DeepClone();
            context.ReplaceChildren(composable, composable);
            parentSs.OperationBehaviourMapping = referenceMeasurementControllers;
            return composable;
        }

        /// <summary>
        /// Only the Dark, MaxRefExt, MinRefExt and MaxRefInt slots of the six are filled. When none
        /// of them is extracted, the method returns false and sets references to null.
        /// </summary>
        private bool GetReferencesAsSpectra(ISpectrumSource ss, out Spectrum[] references)
        {
            var referenceData = ss.ReferenceData;
            references = new Spectrum[6];

            if (NamedByteData.HasData(referenceData))
            {
                var index = ReferenceBufferIndex.Dark;
                references[(int) index] = referenceData.ExtractReference(index, ss.SpectralType);
                index = ReferenceBufferIndex.MaxRefExt;
                references[(int) index] = referenceData.ExtractReference(index, ss.SpectralType);
                index = ReferenceBufferIndex.MinRefExt;
                references[(int) index] = referenceData.ExtractReference(index, ss.SpectralType);
                index = ReferenceBufferIndex.MaxRefInt;
                references[(int) index] = referenceData.ExtractReference(index, ss.SpectralType);
            }

            var hasReferences = references.Any(x => x != null);
            if (!hasReferences)
            {
                references = null;
            }

            return hasReferences;
        }

        /// <summary>
        /// The value comes from the first module info entry of the chosen spectrum; the result is
        /// null when no spectrum fits or there is no extended info.
        /// </summary>
        private uint? GetAverage(Spectrum[] references, bool forReference)
        {
            var specForParameter = forReference
                ? GetSpectrumForExternalReferenceParameter(references)
                : GetSpectrumForSampleParameter(references);

            if (specForParameter == null)
            {
                return null;
            }

            return specForParameter.ExtendedInfo?.ListMetaInfoModule.First()?.Average;
        }

        /// <summary>
        /// This mirrors GetAverage and reads IntegTimeMs from the same first module info entry.
        /// </summary>
        private double? GetIntegrationTimeMs(Spectrum[] references, bool forReference)
        {
            var specForParameter = forReference
                ? GetSpectrumForExternalReferenceParameter(references)
                : GetSpectrumForSampleParameter(references);
            if (specForParameter == null)
            {
                return null;
            }

            return specForParameter.ExtendedInfo?.ListMetaInfoModule.First()?.IntegTimeMs;
        }

        /// <summary>
        /// The external max is preferred and the external min is the fallback; the result is null
        /// when both slots are empty.
        /// </summary>
        private Spectrum GetSpectrumForExternalReferenceParameter(Spectrum[] references)
        {
            var index = ReferenceBufferIndex.MaxRefExt;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            index = ReferenceBufferIndex.MinRefExt;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            return null;
        }

        /// <summary>
        /// Slots are tried in the order dark, internal max, external max, external min, and the
        /// first non-null one wins.
        /// </summary>
        private Spectrum GetSpectrumForSampleParameter(Spectrum[] references)
        {
            var index = ReferenceBufferIndex.Dark;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            index = ReferenceBufferIndex.MaxRefInt;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            index = ReferenceBufferIndex.MaxRefExt;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            index = ReferenceBufferIndex.MinRefExt;
            if (references[(int) index] != null)
            {
                return references[(int) index];
            }

            return null;
        }
    }
}
