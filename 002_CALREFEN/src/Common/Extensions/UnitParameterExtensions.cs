using System;
using System.Linq;
using CALREFEN.Driver.Data;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Static hardware configuration / unit parameter extension methods class
    /// </summary>
    public static class UnitParameterExtensions
    {
        /// <summary>
        /// Is this a transmission measurement unit
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsTransmissionUnit(this SpectralUnitParameter spectralUnitParameter)
        {
            // A unit counts as transmission when any channel is a Transmission channel, so one unit
            // can be both transmission and reflection.
            return spectralUnitParameter.SpectralChannelParameters.Any(
                scp => scp.SpectralChannelType == SpectralMeasurementChannelType.Transmission);
        }

        /// <summary>
        /// Is this a reflection measurement unit
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsReflectionUnit(this SpectralUnitParameter spectralUnitParameter)
        {
            return spectralUnitParameter.SpectralChannelParameters.Any(
                scp => scp.SpectralChannelType == SpectralMeasurementChannelType.Reflection);
        }

        /// <summary>
        /// Is this a combined reflection & transmission measurement unit
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsReflectionTransmissionUnit(this SpectralUnitParameter spectralUnitParameter)
        {
            return spectralUnitParameter.IsTransmissionUnit() && spectralUnitParameter.IsReflectionUnit();
        }

        /// <summary>
        /// Is this a measurement unit which has a bypass channel
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool HasBypass(this SpectralUnitParameter spectralUnitParameter)
        {
            return spectralUnitParameter.SpectralChannelParameters.Any(scp => scp.SpectralChannelType == SpectralMeasurementChannelType.Bypass);
        }

        /// <summary>
        /// Is this the Garmerio-P hardware setup (no plug-in modules)
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsGarmerioPHardware(this SpectralUnitParameter spectralUnitParameter)
        {
            // All returns true for an empty module list, so a unit without modules passes this
            // test and both tests below.
            return spectralUnitParameter.ModuleParameters.All(mp => mp is GarmerioSpectrumSourceParameterBase);
        }

        /// <summary>
        /// Is this the Garmerio-III-P hardware setup (only plug-in modules)
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsGarmerioIIIPHardware(this SpectralUnitParameter spectralUnitParameter)
        {
            // Exact type test: a unit that mixes module kinds passes none of these hardware tests.
            return spectralUnitParameter.ModuleParameters.All(mp => mp is GarmerioIIIPSpectrumSourceParameter);
        }

        /// <summary>
        /// Is this the Garmerio-IV-P hardware setup (only plug-in modules)
        /// </summary>
        /// <param name="spectralUnitParameter"></param>
        /// <returns></returns>
        public static bool IsGarmerioIVPHardware(this SpectralUnitParameter spectralUnitParameter)
        {
            return spectralUnitParameter.ModuleParameters.All(mp => mp is GarmerioIVPSpectrumSourceParameter);
        }

        #region Document new methods

        /// <summary>
        /// Adapts integration times to actual lowest values of none-bypass module. 
        /// Call if SpectralUnitParameter.LinkIntegrationTimeWithRelatedModules was not applied to UnitParameters before saving or 
        /// returns false at SpectralUnitParameter.LinkIntegrationTimeWithRelatedModules
        /// </summary>
        /// <param name="spectralUnitParameter">The unit parameters</param>
        /// <param name="ignoreChannelTypes">The returned integration times are the minimum of all connected modules. If this should not be applied to bypass, set <see cref="SpectralMeasurementChannelType.Bypass"/></param>
        /// <returns>The unit parameters itself</returns>
        public static SpectralUnitParameter AdjustIntegrationTimesOfDependentModules(this SpectralUnitParameter spectralUnitParameter, 
            SpectralMeasurementChannelType[] ignoreChannelTypes = null)
        {
            // The times are read, changed in place, then written back, so the change only takes
            // effect through SetIntegrationTimeAndAverage.
            var its = spectralUnitParameter.GetIntegrationTimes();
            AdjustIntegrationTimesOfDependentModules(spectralUnitParameter, its, ignoreChannelTypes);
            spectralUnitParameter.SetIntegrationTimeAndAverage(its, null);
            return spectralUnitParameter;
        }

        /// <summary>
        /// Adapts integration times to actual lowest values of dependent modules (at least set after init or call explicit after <see cref="UnitParameterExtensions.CopyIntegrationTimesAndAveragesToDependentModules"/>)
        /// </summary>
        /// <param name="spectralUnitParameter">The unit parameters, should not be null. For null might set IntegrationTimes to Zero</param>
        /// <param name="integrationTimes">The integration times (AND would be set as side effect if not null)</param>
        /// <param name="ignoreChannelTypes">Channels to be ignored (mainly <see cref="SpectralMeasurementChannelType"/></param>
        public static void AdjustIntegrationTimesOfDependentModules(this SpectralUnitParameter spectralUnitParameter, double[] integrationTimes, 
            SpectralMeasurementChannelType[] ignoreChannelTypes = null)
        {
            // Time indices must match module indices, and each linked index must be valid for both
            // the module list and the array.
            if (integrationTimes == null)
                return;
            if (spectralUnitParameter.ModuleParameters == null || spectralUnitParameter.ModuleParameters.Count == 0)
                return;

            var doneIndices = new System.Collections.Generic.List<int>();
            for (var i = 0; i < spectralUnitParameter.ModuleParameters.Count; i++)
            {
                // A module that was already handled as a linked source is skipped, so each linked
                // group is processed from its first owner only.
                if (doneIndices.Contains(i))
                    continue;

                var parameter = spectralUnitParameter.ModuleParameters[i];
                // Ignored modules are skipped whole, so their linked sources keep their own times.
                if (ignoreChannelTypes != null && ignoreChannelTypes.Contains(parameter.ModuleType))
                    continue;

                foreach (var index in parameter.LinkedSpectrumSources)
                {
                    // The index is marked done before the ignore check, so an ignored linked
                    // module is not processed again later.
                    doneIndices.Add(index);
                    var bypassParameter = spectralUnitParameter.ModuleParameters[index];
                    if (ignoreChannelTypes != null && ignoreChannelTypes.Contains(bypassParameter.ModuleType))
                        continue;

                    // Both modules get the smaller time, for example 20 ms and 35 ms both become
                    // 20 ms, so the linked modules never run longer than either one.
                    var minIntegrationTime = System.Math.Min(integrationTimes[i], integrationTimes[index]);
                    integrationTimes[i] =
                        integrationTimes[index] =
                            minIntegrationTime;
                }
            }
        }

        /// <summary>
        /// Copies the <see cref="IntegrationTime"/> and <see cref="Average"/> to related modules (e.g. the bypass module)
        /// </summary>
        /// <param name="spectralUnitParameter">The unit parameters</param>
        /// <param name="index">The index of module</param>
        public static void CopyIntegrationTimesAndAveragesToDependentModules(this SpectralUnitParameter spectralUnitParameter, int index)
        {
            // Linked modules take the owner's integration time and average, both the live values
            // and the stored sample and reference arrays. The arrays must be at least as long as
            // the highest index used.
            var parameter = spectralUnitParameter.ModuleParameters[index];
            foreach (var idx in parameter.LinkedSpectrumSources)
            {
                var bypassParameter = spectralUnitParameter.ModuleParameters[idx];

                bypassParameter.IntegrationTime.Value = parameter.IntegrationTime.Value;
                bypassParameter.Average.Value = parameter.Average.Value;
                spectralUnitParameter.SampleMeasurementModuleIntegrationTimesMs[idx] =
                    spectralUnitParameter.SampleMeasurementModuleIntegrationTimesMs[index];
                spectralUnitParameter.ReferenceMeasurementModuleIntegrationTimesMs[idx] =
                    spectralUnitParameter.ReferenceMeasurementModuleIntegrationTimesMs[index];
                spectralUnitParameter.SampleMeasurementAverages[idx] =
                    spectralUnitParameter.SampleMeasurementAverages[index];
                spectralUnitParameter.ReferenceMeasurementAverages[idx] =
                    spectralUnitParameter.ReferenceMeasurementAverages[index];
            }
        }

        #endregion
    }
}
