/*
 * Abstract base for flash lamps: it holds flash count, averaging, read mode and stream cycle
 * settings, leaves the state and the measurement cycle of reset, prepare, start and stop to
 * derived classes, and rejects a lamp shared by more than one enabled spectrometer at
 * initialization. Unlike the continuous lamp base it keeps no switching timer, and its state
 * properties are abstract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Core
{
    public abstract class SpectralFlashLampBase : ParameterizableBase, ISpectralFlashLampControl
    {
        #region public properties

        public abstract AutoWaveRangeDetection.LampType LampType { get; }

        public abstract SpectralFlashLampRuntimeState RuntimeState { get; protected set; }

        public abstract int LampState { get; protected set; }

        public uint Average { get; set; }

        /// <summary>
        /// The constructor starts it at 1, inside the default range 1 to 100 given by MinFlashNumb
        /// and MaxFlashNumb, which only derived classes can change.
        /// </summary>
        public uint FlashNumb { get; set; }

        public uint MaxFlashNumb { get; protected set; }

        public uint MinFlashNumb { get; protected set; }

        public bool MeasuringBeamOpen { get; set; }

        public bool InitOpensMeasuringbeam { get; set; }

        public ReadMode ReadMode { get; set; }

        public uint StreamCycleCount { get; set; }

        public uint StreamCycleIntervalMs { get; set; }

        /// <summary>
        /// Fixed true for flash lamps and hidden from the property list.
        /// </summary>
        [CALREFEN.Composables.Property("isflash", "Flash Lamp", "Hardware Reference", "Is lamp a flash lamp", true, IsVisible = false)]
        public bool LampIsFlash { get; set; } = true;
        #endregion public properties

        /// <summary>
        /// Defaults: one average, one flash, beam open, flash range 1 to 100.
        /// </summary>
        protected SpectralFlashLampBase()
        {
            Average = 1;
            FlashNumb = 1;
            MeasuringBeamOpen = true;
            MaxFlashNumb = 100;
            MinFlashNumb = 1;
        }

        #region public methods

        public abstract void ResetMeasurement(Guid callerId);

        public abstract void PrepareMeasurement(Guid callerId);

        public abstract void StartMeasurement(Guid callerId);

        public abstract void StopMeasurement(Guid callerId);

        public abstract double Time4FlashsInMs(ulong flashNumb);

        #region private classes

        /// <summary>
        /// Flash lamp codes 9, 10 and 12 are numbers none of the continuous lamp enums use;
        /// Undefined is the same value as Unspecified.
        /// </summary>
        [ReflectionKnownType]
        public enum LampTypeFlash600
        {
            [LocalizedDescription("Unspecified")]
            Unspecified = 0,

            [LocalizedDescription("BLX")]
            BLX = 9,

            [LocalizedDescription("BLX F")]
            BLXF = 10,

            [LocalizedDescription("BLX CZ6")]
            BLXCZ6 = 12,

            // No type set.
            [LocalizedDescription("Unspecified")]
            Undefined = Unspecified
        }

        #endregion

        /// <summary>
        /// Same shared-lamp check as in the continuous lamp base, but no state is reset afterwards.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            List<ISpectrometerDevice> devicesConnectedToMe = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, devicesConnectedToMe);
            RemoveNonActiveProfiles(devicesConnectedToMe);
            if(devicesConnectedToMe.Count(dd => dd.IsAllChildsEnabled == true) > 1)
                throw new Exceptions.SharedObjectException(
                    devicesConnectedToMe[0].UniqueID,
                    devicesConnectedToMe[1].UniqueID,
                    $"flash lamp '{Name}'",
                    devicesConnectedToMe[0].Name,
                    devicesConnectedToMe[1].Name);
        }

        /// <summary>
        /// Default: no range is detected, both outputs are 0 and false is returned.
        /// </summary>
        public virtual bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            minWave = 0.0;
            maxWave = 0.0;
            return false;
        }

        #endregion public methods
    }
}
