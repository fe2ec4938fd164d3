/*
 * Describes a spectral result channel: its spectral type, the ids of the spectrum sources it uses,
 * one parameter entry per source, and the wavelength axis. UpdateModules brings the per-source
 * entries in line with the ids. A missing entry is filled from the unit's module list or from a
 * matching spectrum source, and an entry with an empty ModuleId is replaced by the unit's entry
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Data
{
    [DataContract(Name = nameof(SpectralResultChannelParameter))]
    public class SpectralResultChannelParameter : ResultChannelParameter
    {
        /// <summary>
        /// Starts with empty id and parameter lists; Wavelengths stays null until it is assigned.
        /// </summary>
        public SpectralResultChannelParameter(string name, ChannelType channelType,
            SpectralMeasurementChannelType spectralType) : base(name, channelType)
        {
            SpectralChannelType = spectralType;
            SpectrumSourceIds = new List<Guid>();
            SpectrumSourceParameters = new SpectrumSourceParameterList();
        }

        [DataMember(Name = nameof(SpectralChannelType))]
        public SpectralMeasurementChannelType SpectralChannelType { get; set; }

        [DataMember(Name = "SpectrumSourceIDs")]
        public List<Guid> SpectrumSourceIds { get; set; }

        [DataMember(Name = nameof(SpectrumSourceParameterList))]
        public SpectrumSourceParameterList SpectrumSourceParameters { get; set; }

        [DataMember(Name = nameof(Wavelengths))]
        public double[] Wavelengths { get; set; }

        public void UpdateModules(SpectrumSourceParameterList moduleParameters, IComposableCollection<ISpectrumSource> spectrumSources)
        {
            foreach (var ssId in SpectrumSourceIds)
            {
                var moduleParameter = SpectrumSourceParameters[ssId];
                var hasModule = moduleParameter != null;
                var hasPjh30Module = moduleParameter != null && moduleParameter.ModuleId == Guid.Empty;
                var correspondingUnitParameterExist = moduleParameters[ssId] != null;

                // Only two cases change anything: there is no entry for the id, or there is an
                // empty-ModuleId placeholder and the unit has an entry for the id. A real entry,
                // or a placeholder with no unit entry, is left as it is.
                if (!hasModule || (hasPjh30Module && correspondingUnitParameterExist))
                {
                    if (hasPjh30Module)
                    {
                        // Removing before adding keeps one entry for the id. The replacement is
                        // appended, so it moves to the end of the list.
                        SpectrumSourceParameters.Remove(moduleParameter);
                    }
                    
                    if (correspondingUnitParameterExist)
                    {
                        moduleParameter = moduleParameters[ssId];
                    }
                    else
                    {
                        // When spectrumSources is null, no default is built and nothing is added
                        // for this id.
                        var spectrumSource = spectrumSources?.FirstOrDefault(s => s.UniqueID == ssId);
                        if (spectrumSource != null)
                        {
                            // Use null-keys to allow default initialization 
                            moduleParameter = new SpectrumSourceParameter(Guid.Empty, null, null, null, spectrumSource.SpectralType, spectrumSource.SpectralRange, null, false, 0, 0);
                        }
                    }

                    if (moduleParameter != null)
                    { 
                        SpectrumSourceParameters.Add(moduleParameter);
                    }
                }
            }
        }

        public override string ToString()
        {
            var retVal = base.ToString();

            retVal += "  Channeltype   : " + SpectralChannelType + "\r\n";

            if (Wavelengths != null && Wavelengths.Length > 0)
            {
                // Prints only the first and last wavelengths, with two decimals in the current
                // culture's number format, for example 380.00 .. 780.00.
                retVal += "  Wavelengths   : " + Wavelengths[0].ToString("N2") + " .. " + Wavelengths.Last().ToString("N2") + "\r\n";
            }

            foreach (var spectrumSourceParameter in SpectrumSourceParameters)
            {
                retVal += spectrumSourceParameter;
            }

            return retVal;
        }
    }
}
