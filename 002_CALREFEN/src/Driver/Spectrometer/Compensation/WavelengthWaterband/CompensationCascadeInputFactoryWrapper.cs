/*
 * Wraps a cascade input so that a normal reference-cache request returns the factory reference
 * cache instead. Every other member forwards unchanged to the wrapped input. The waterband step
 * builds a side cascade over these wrappers, so that any step in it that asks for a reference
 * cache gets factory references.
 */
using System;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;

namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    public class CompensationCascadeInputFactoryWrapper : ICompensationCascadeInput
    {
        private readonly ICompensationCascadeInput _input;

        public CompensationCascadeInputFactoryWrapper(ICompensationCascadeInput input)
        {
            _input = input;
        }

        public Guid ID => _input.ID;
        
        public Guid ModuleID => _input.ModuleID;
        
        public SpectralType Type => _input.Type;
        
        public IReferenceCache GetReferenceCache(SignalType signalType)
        {
            // This is the only member that differs from the inner input: the normal lookup is
            // routed to the factory cache.
            return _input.GetFactoryReferenceCache(signalType);
        }

        public IRevisionPixelParameter GetRevisionPixelParameter()
        {
            return _input.GetRevisionPixelParameter();
        }
        
        public INonlinear3SParameter GetNonlinear3SParameter()
        {
            return _input.GetNonlinear3SParameter();
        }
        
        public IReferenceCache GetFactoryReferenceCache(SignalType signalType)
        {
            return _input.GetFactoryReferenceCache(signalType);
        }
    }
}
