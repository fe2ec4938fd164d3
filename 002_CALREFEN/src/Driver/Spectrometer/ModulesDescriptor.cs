/*
 * Groups the spectral modules of one setup (SampleModule, SampleModuleT, BypassModule and the
 * NIR-part modules of wide range for sample and bypass) under the ModulesDescriptorType given at
 * construction.
 */
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer
{
    public class ModulesDescriptor
    {
        public ModulesDescriptorType ModulesDescriptorType { get; set; }
        public ISpectralModule SampleModule { get; set; }
        public ISpectralModule SampleModuleT { get; set; }
        public ISpectralModule SampleNirPartModuleOfWideRange { get; set; }
        public ISpectralModule BypassModule { get; set; }
        public ISpectralModule BypassNirPartModuleOfWideRange { get; set; }
    
        public ModulesDescriptor(ModulesDescriptorType modulesDescriptorType)
        {
            this.ModulesDescriptorType = modulesDescriptorType;
        }
    }
}
