/*
 * Creates one cascade input per spectrum source of a measurement unit and gives all of them a
 * shared way to reach factory reference spectra. The factory measurement unit is loaded at most
 * once, on the first request for a factory cache. It comes from the supplied device function or
 * else from the device configuration stored on the hardware, and every later request reuses the
 * result.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectralMeasurementUnitWrapperFactory
    {
        private readonly ISpectralMeasurementUnit _measurementUnit;
        private readonly Func<ISpectrometerDevice> _getFactoryDeviceFunc;
        private bool _factoryMeasurementUnitLoaded;
        private ISpectralMeasurementUnit _factoryMeasurementUnit;

        public SpectralMeasurementUnitWrapperFactory(ISpectralMeasurementUnit measurementUnit,
                                                     Func<ISpectrometerDevice> getFactoryDeviceFunc = null)
        {
            _measurementUnit = measurementUnit;
            _getFactoryDeviceFunc = getFactoryDeviceFunc;
        }

        public IEnumerable<ICompensationCascadeInput> CreateInputs()
        {
            // Select is deferred, so each enumeration creates new input objects; all of them share
            // CreateFactoryReferenceCache and so one factory unit.
            return _measurementUnit.SpectrumSources
                                   .Select(x => new SpectrumSourceCompensationCascadeInput(x, CreateFactoryReferenceCache));
        }

        private IReferenceCache CreateFactoryReferenceCache(ISpectrumSource arg1, SignalType arg2)
        {
            // A load that was already tried and failed answers with an empty cache without trying
            // again.
            if (_factoryMeasurementUnitLoaded && _factoryMeasurementUnit == null) return new EmptyReferenceCache();
            if (_factoryMeasurementUnit == null)
            {
                _factoryMeasurementUnitLoaded = true;

                var factoryDevice = _getFactoryDeviceFunc != null
                    ? _getFactoryDeviceFunc()
                    : _measurementUnit.GetDeviceFromConfigStoredOnHardware(
                        _measurementUnit.ProfileName,
                        out bool noDevice);

                if(factoryDevice == null) return new EmptyReferenceCache();

                // try to reload the unit
                factoryDevice.ActiveProfile = _measurementUnit.ProfileName;
                // The first spectral measurement unit under the unit's own profile name becomes
                // the factory unit.
                _factoryMeasurementUnit = factoryDevice.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
                if (_factoryMeasurementUnit == null) return new EmptyReferenceCache();
            }

            // Looks up the factory unit's source with the same spectral type and range as arg1 and
            // wraps it for the signal type arg2.
            return new SpectrumSourcePersistantReferenceCache(
                _factoryMeasurementUnit.GetSpectrumSource(
                    arg1.SpectralType, arg1.SpectralRange, false), arg2);
        }
    }
}
