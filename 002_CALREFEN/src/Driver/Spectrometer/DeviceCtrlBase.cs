/*
 * Exposes a spectral measurement unit through flat, index-based calls for modules, continuous
 * lamps and multiplexer motors. Each call enumerates the unit's spectrum sources again and removes
 * repeats, so an index is a device's position in first-seen order. The matching count methods use
 * the same de-duplication, which makes indices 0 to count-1 valid. The unit reference is the only
 * state held. Init calls should come before measurement, wavelength and lamp-switch calls, because
 * those throw NotInitializedException on an uninitialized device. Blocking lamp and motor moves
 * poll the runtime state every 50 ms until it reports Stable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Simulation;
using PropertyCollection = CALREFEN.Common.Data.PropertyCollection;
namespace CALREFEN.Driver.Spectrometer
{
    public class DeviceCtrlBase : IDeviceControl
    {
        /// <summary>
        /// Source of every device lookup; it is set once in the constructor.
        /// </summary>
        protected ISpectralMeasurementUnit _unit;
        /// <summary>
        /// Factory returning the base implementation for the given unit.
        /// </summary>
        public static IDeviceControl CreateDeviceCtrl(ISpectralMeasurementUnit unit)
        {
            return new DeviceCtrlBase(unit);
        }

        public DeviceCtrlBase(ISpectralMeasurementUnit unit)
        {
            _unit=unit;
        }
        #region IDeviceCtrl
        // Init module
        public virtual void InitModule(uint index)
        {
            // Initialization is idempotent: a module that is already initialized is not
            // initialized again, and a failed Init surfaces as NotInitializedException.
            ISpectralModule module=GetModule(index);
            if(module.IsInitialized)
                return;
            module.Init();
            if(!module.IsInitialized)
                throw new NotInitializedException();
        }
        // get number of modules
        public virtual uint GetModuleNumb()
        {
            // The Where filter is deferred, so Contains sees the modules already added during this
            // same loop; sources sharing a module count it once, e.g. sources with modules A, A, B
            // give 2.
            List<ISpectralModule> mods=new List<ISpectralModule>();
            foreach(ISpectrumSource ss in _unit.SpectrumSources.Where(ss => !mods.Contains(ss.Module)))
                mods.Add(ss.Module);
            return (uint)mods.Count;
        }
        // set int time of an module
        public virtual double SetIntegrationTimeMs(uint index, double integrationTime)
        {
            ISpectralModule module=GetModule(index);
            // The value is captured before assignment, so the caller gets the previous integration
            // time back and can restore it later.
            double ret=module.IntegrationTimeMsWithRange.Value;
            module.IntegrationTimeMsWithRange.Value=integrationTime;
            return ret;
        }
        // get int time of an module
        public virtual double GetIntegrationTimeMs(uint index)
        {
            ISpectralModule module=GetModule(index);
            return module.IntegrationTimeMsWithRange.Value;
        }
        // set average of an module
        public virtual uint SetAverage(uint index, uint average)
        {
            ISpectralModule module=GetModule(index);
            // Returns the average that was in effect before this call.
            uint ret=module.AverageWithRange.Value;
            module.AverageWithRange.Value=average;
            return ret;
        }
        // get average of an module
        public virtual uint GetAverage(uint index)
        {
            ISpectralModule module=GetModule(index);
            return module.AverageWithRange.Value;
        }
        // start measurement
        public virtual void StartMeasurement(uint index)
        {
            ISpectralModule module=GetModule(index);
            if(!module.IsInitialized)
                throw new NotInitializedException();
            // Stop, reset, prepare with an empty property collection, then start: this sequence
            // makes any earlier run on the module end before a new one begins.
            Guid guid=Guid.Empty; // we must use here the empty GUID, because spectral modules must be handled with GUID = empty
            module.StopMeasurement(guid);
            module.ResetMeasurement(guid, Guid.Empty);
            module.PrepareMeasurement(guid, new PropertyCollection());
            module.StartMeasurement(guid);
        }
        // get measurement result
        public virtual double[] GetMeasurementResult(uint index)
        {
            ISpectralModule module=GetModule(index);
            if(!module.IsInitialized)
                throw new NotInitializedException();
            Guid guid=Guid.Empty; // we must use here the empty GUID, because spectral modules must be handled with GUID = empty
            // Gives the module a chance to finish and build its result; until the runtime state is
            // Finished the method returns null, so callers poll.
            module.CheckMeasuringAndCreateResult(guid);
            // Only the first data row is returned; GetMeasurementResultMatrix returns all rows.
            return module.GetRuntimeState(guid)==Composables.SpectralModuleRuntimeState.Finished ? module.GetResult(guid).Data[0] : null;
        }
        /// <summary>
        /// Same as GetMeasurementResult but returns every row of the result data, or null while the
        /// measurement has not finished.
        /// </summary>
        public virtual double[][] GetMeasurementResultMatrix(uint index)
        {
            ISpectralModule module=GetModule(index);
            if(!module.IsInitialized)
                throw new NotInitializedException();
            Guid guid=Guid.Empty; // we must use here the empty GUID, because spectral modules must be handled with GUID = empty
            module.CheckMeasuringAndCreateResult(guid);
            return module.GetRuntimeState(guid)==Composables.SpectralModuleRuntimeState.Finished ? module.GetResult(guid).Data : null;

        }
        // stop measurement
        public virtual void StopMeasurement(uint index)
        {
            ISpectralModule module=GetModule(index);
            if(!module.IsInitialized)
                throw new NotInitializedException();
            Guid guid=Guid.Empty; // we must use here the empty GUID, because spectral modules must be handled with GUID = empty
            module.StopMeasurement(guid);
        }
        // get wavelengths
        public virtual double[] GetWavelength(uint index)
        {
            ISpectralModule module=GetModule(index);
            if(!module.IsInitialized)
                throw new NotInitializedException();
            // Wavelengths come straight from the module and are only available after
            // initialization.
            return module.WavelengthArray;
        }
        // init lamp
        public virtual void InitLamp(uint index)
        {
            // Lamp indices follow the order of GetContinousLamp; initialization is skipped when
            // already done and throws if it fails.
            ISpectralContinuousLampControl lamp=GetContinousLamp(index);
            if(lamp.IsInitialized)
                return;
            lamp.Init();
            if(!lamp.IsInitialized)
                throw new NotInitializedException();
        }
        // get number of lamps
        public virtual uint GetLampNumb()
        {
            // A lamp shared by several spectrum sources is counted once; the deferred Where checks
            // the list as it grows.
            List<ISpectralContinuousLampControl> lamps=new List<ISpectralContinuousLampControl>();
            foreach(ISpectrumSource ss in _unit.SpectrumSources)
                foreach(ISpectralContinuousLampControl lamp in ss.ContinuousLamps.Where(lamp => !lamps.Contains(lamp)))
                    lamps.Add(lamp);
            return (uint)lamps.Count;
        }
        // switch lamps on / off, returns: state before the call
        public virtual bool SwitchLampOnOff(uint index, bool on)
        {
            ISpectralContinuousLampControl lamp=GetContinousLamp(index);
            if(!lamp.IsInitialized)
                throw new NotInitializedException();
            // The returned value is the measuring-beam state read before switching, not the lamp
            // power state.
            bool stateBefore=lamp.MeasuringBeamOpen;
            lamp.MeasuringBeamOpen=on;
            // The new beam state only takes effect on Switch; the loop then blocks with no timeout
            // until the lamp reports Stable.
            lamp.Switch();
            while(lamp.RuntimeState!=SpectralContinuousLampRuntimeState.Stable)
                Thread.Sleep(50);
            return stateBefore;
        }
        // init motor
        public virtual void InitMotor(uint index)
        {
            // Initializes the motor only when it is not initialized yet; a failed Init throws.
            ISpectralMultiplexerControl motor=GetMultiplexer(index);
            if(motor.IsInitialized)
                return;
            motor.Init();
            if(!motor.IsInitialized)
                throw new NotInitializedException();
        }
        // get number of motors
        public virtual uint GetMotorNumb()
        {
            // Counts distinct multiplexers across all sources, in the same order GetMultiplexer
            // uses for indices.
            List<ISpectralMultiplexerControl> list=new List<ISpectralMultiplexerControl>();
            foreach(ISpectrumSource ss in _unit.SpectrumSources)
                foreach(ISpectralMultiplexerControl mux in ss.Multiplexers.Where(mux => !list.Contains(mux)))
                    list.Add(mux);
            return (uint)list.Count;
        }
        // Driving based | Optional usage of IMultiplexerPosition
        public virtual uint DriveToPosition(uint index, uint position)
        {
            // Unlike the other motor calls, this one does not check IsInitialized.
            ISpectralMultiplexerControl motor=GetMultiplexer(index);
            uint prevPosition;
            // Multiplexers that implement IMultiplexerPosition drive synchronously through that
            // interface. Others are moved by setting the channel index and switching, then polling
            // until Stable.
            if(motor is IMultiplexerPosition)
            {
                IMultiplexerPosition p = (IMultiplexerPosition)motor;
                prevPosition=p.GetCurrentPosition();
                p.DriveToPositionSync(position);
            }
            else
            {
                prevPosition=motor.ChannelIndex;
                motor.ChannelIndex=position;
                motor.Switch();
                while(motor.RuntimeState!=SpectralMultiplexerRuntimeState.Stable)
                    Thread.Sleep(50);
            }
            // The previous position or channel is returned so the caller can drive back.
            return prevPosition;
        }

        public virtual uint GetCurrentPosition(uint index)
        {
            ISpectralMultiplexerControl motor=GetMultiplexer(index);
            // Only the revolver OSS multiplexer queries a current position; other multiplexers
            // report their channel index.
            if(!(motor is CenSpectrometerRevolverMultiplexerOss))
                return motor.ChannelIndex;
            return ((CenSpectrometerRevolverMultiplexerOss)motor).GetCurrentPosition();
        }
        public virtual int DriveToIncrement(uint index, int increment)
        {
            // All increment, lock and zero-increment operations exist only on the revolver OSS
            // multiplexer; any other type throws NotSupportedException.
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            int prevIncrement=motor.GetCurrentIncrement();
            // Returns the increment read before the synchronous drive.
            motor.DriveToIncrementSync(increment);
            return prevIncrement;
        }
        public virtual int GetCurrentIncrement(uint index)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            return motor.GetCurrentIncrement();
        }
        public virtual int GetIncrementsForPosition(uint index, uint position, bool factoryDefault)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            // factoryDefault selects whether the factory-default increment table or the working
            // one is read.
            return motor.GetIncrementsForPosition(position, factoryDefault);
        }
        public virtual void SaveIncrementsForPosition(uint index, uint position, int increment, bool persist, bool factoryDefault)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            // persist and factoryDefault are passed through unchanged; what they store is decided
            // by the multiplexer.
            motor.SaveIncrementsForPosition(position, increment, persist, factoryDefault);
        }

        public virtual void SetLockState(uint index, bool on)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            motor.SetLockState(on);
        }
        public virtual bool GetCurrentLockState(uint index)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            return motor.GetCurrentLockState();
        }
        public virtual int GetMaxIncrement(uint index)
        {
            CenSpectrometerRevolverMultiplexerOss motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerOss;
            if(motor==null)
                throw new System.NotSupportedException();
            return motor.GetMaxIncrement();
        }
        public virtual string GetSapNoA8A10(uint index)
        {
            // A motor that is not the A10 revolver type yields null rather than an exception.
            CenSpectrometerRevolverMultiplexerA10 motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerA10;
            if(motor==null)
                return null;
            // Leading zeros and dashes are stripped as a set, so "000-45" becomes "45", and zeros
            // after a dash are removed too.
            return motor.ReadSapNo().TrimStart('0','-');
        }
        public virtual string GetSerialNoA8A10(uint index)
        {
            CenSpectrometerRevolverMultiplexerA10 motor=GetMultiplexer(index) as CenSpectrometerRevolverMultiplexerA10;
            if(motor==null)
                return null;
            // Returns the A10 revolver's serial number, or null for any other multiplexer type.
            return motor.SerialNo;
        }

		public virtual bool FindZeroIncrement(uint index)
		{
			// The lookup runs before the test flag, so an invalid index still throws even when a
			// forced failure is configured.
			var multiplexer = GetMultiplexer(index);
			if (CalrefenTestContext.Instance.FailFindZeroIncrement)
				return false;
			var oss = multiplexer as CenSpectrometerRevolverMultiplexerOss;

			if (oss != null)
				return oss.FindZeroIncrement();
			// The simulated multiplexer always reports success; types that are neither OSS nor
			// simulated throw NotSupportedException.
			if (multiplexer is SimSpectrometerMultiplexer)
				return true;
			throw new System.NotSupportedException();
		}
        #endregion
        #region helper
        public ISpectralModule GetModule(uint index)
        {
            // The index counts distinct modules in the order their sources are enumerated. For
            // sources with modules A, A, B, index 1 returns B, and index 2 or higher throws
            // ComposableException.
            List<ISpectralModule> mods=new List<ISpectralModule>();
            int cnt=0;
            foreach(ISpectrumSource ss in _unit.SpectrumSources.Where(ss => !mods.Contains(ss.Module)))
            {
                if(cnt==index)
                    return ss.Module;
                mods.Add(ss.Module);
                cnt++;
            }
            throw new Composables.ComposableException("invalid index");
        }
        public ISpectralContinuousLampControl GetContinousLamp(uint index)
        {
            // Walks every source's lamps in order and skips lamps already seen, so an index counts
            // distinct lamps; an out-of-range index throws.
            List<ISpectralContinuousLampControl> lamps=new List<ISpectralContinuousLampControl>();
            int cnt=0;
            foreach(ISpectrumSource ss in _unit.SpectrumSources)
                foreach(ISpectralContinuousLampControl lamp in ss.ContinuousLamps.Where(lamp => !lamps.Contains(lamp)))
                {
                    if(cnt==index)
                        return lamp;
                    lamps.Add(lamp);
                    cnt++;
                }
            throw new Composables.ComposableException("invalid index");
        }

        public ISpectralMultiplexerControl GetMultiplexer(uint index)
        {
            // Same scheme as GetContinousLamp for multiplexers: distinct motors in source order,
            // and an out-of-range index throws ComposableException.
            List<ISpectralMultiplexerControl> mults=new List<ISpectralMultiplexerControl>();
            int cnt=0;
            foreach(ISpectrumSource ss in _unit.SpectrumSources)
                foreach(ISpectralMultiplexerControl mux in ss.Multiplexers.Where(mux => !mults.Contains(mux)))
                {
                    if(cnt==index)
                        return mux;
                    mults.Add(mux);
                    cnt++;
                }
            throw new Composables.ComposableException("invalid index");
        }
        #endregion
    }
}
