/*
 * Exposes the Opto measurement settings of a spectrometer module as typed properties and keeps a
 * serialized copy of them on the component. Each Opto property reads or writes a keyed entry in
 * MeasurementParameter. GetModuleParameter packs the current values into an IVP, IIIP or base
 * parameter object, depending on the module. SetModuleParameter applies such an object and then
 * calls SaveModuleParameters, which serializes a fresh snapshot from GetModuleParameter into
 * SerializedModuleParameters. Init calls base.Init and then runs LoadModuleParameters, which
 * deserializes that blob and feeds it back through SetModuleParameter, so loading also rewrites
 * the stored copy.
 */
namespace CALREFEN.Driver.Spectrometer
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using Babel;
    using CALREFEN.Common.Data;
    using Composables;
    using Data;
    using Spectrometer.Centaurus;

    /// <summary>
    /// The attribute registers the class as a spectrum source composable under a display name and
    /// description, and lists two names it is compatible with.
    /// </summary>
    [ComposableType(ComposableKind.SpectrumSource, "Garmerio Sensor", "Glass Detecting Spectrum Source",
        CompatibleNames = new[] { "Garmerio Sensor", "PelbeVel Sensor" })]
    public class GarmerioSpectralSpectrumSource : SpectralSpectrumSource
    {
        // Holds the DataContract XML bytes written by SaveModuleParameters. A null value means
        // nothing has been stored, and LoadModuleParameters then does nothing.
        [Property("SerializedModuleParameters", "SerializedModuleParameters", "Internal", IsVisible = false)]
        public NamedByteData SerializedModuleParameters { get; set; }
        // Holds Module cast to CenSpectrometerModule, or null when Module is some other type.
        // GetModuleParameter and ForceDarkInAutomaticPlateRecognition each recast it before use,
        // so it never goes stale.
        private CenSpectrometerModule _cenSpectrometerModule;
        // Holds the plate number seen by the previous DetermineIfEdgeDetected call.
        // SetModuleParameter clears it, so the first plate number after new parameters counts as
        // an edge.
        private uint? _lastPlateNumber;


        // The base result is returned unchanged even if loading fails. The load goes through
        // SetModuleParameter, whose Opto setters throw while ModuleCommand is null. Any such
        // exception is logged as a warning instead of failing Init.
        public override bool Init()
        {
            var result = base.Init();
            try
            {
                LoadModuleParameters();
            }
            catch (Exception e)
            {
                CALREFEN.Common.Logging.Logger.Warning(e);
            }
            return result;
        }



        // Reads every shared Opto property, so it throws NotInitializedException while
        // ModuleCommand is null. The flash time is 0.0 when there are no flash lamps.
        public override SpectrumSourceParameter GetModuleParameter()
        {
            _cenSpectrometerModule = Module as CenSpectrometerModule;
            var hasFlashLamps = (FlashLamps.Count > 0);
            var flashTime = 0.0;
            if (hasFlashLamps)
            {
                // Only the first lamp is used: this is its time in milliseconds for a single
                // flash.
                flashTime = FlashLamps[0].Time4FlashsInMs(1);
            }
            // Modules that support the Garmerio commands get the IVP parameter type with its extra
            // averaging, level and master fields. Other Garmerio components get the IIIP type
            // without them, and anything else falls back to the base type.
            if (_cenSpectrometerModule?.SupportsGarmerioCommands ?? false)
            {
                return new GarmerioIVPSpectrumSourceParameter(UniqueID, ModuleSerial, IntegrationTimeMsWithRange.Clone(),
                    AverageWithRange.Clone(), SpectralType, SpectralRange, WavelengthArray.Clone(), hasFlashLamps,
                    flashTime, AdcMax, OptoMonitorPixel, OptoPixelAverage, OptoMeasBoxWidth,
                    OptoSafetyInMs, OptoMeasBoxHeightInPercent, OptoDarkEvery, OptoFloatingReference,
                    OptoLevelDiffInPercent)
                    {
                        OptoAverageReference = OptoAverageReference,
                        OptoAverageSample = OptoAverageSample,
                        OptoLevelDark = OptoLevelDark,
                        OptoLevelWhite = OptoLevelWhite,
                        OptoMasterModule = OptoMasterModule,
                    };
            }
            // Reached by Garmerio modules that lack Garmerio command support, and by Garmerio
            // components that are not CenSpectrometerModule instances. These get IIIP, which has
            // no averaging, level or master fields.
            if (DriverComposableFactory.IsGarmerioComponent(Module))
            {
                return new GarmerioIIIPSpectrumSourceParameter(UniqueID, ModuleSerial, IntegrationTimeMsWithRange.Clone(),
                    AverageWithRange.Clone(), SpectralType, SpectralRange, WavelengthArray.Clone(), hasFlashLamps,
                    flashTime, AdcMax, OptoMonitorPixel, OptoPixelAverage, OptoMeasBoxWidth,
                    OptoSafetyInMs, OptoMeasBoxHeightInPercent, OptoDarkEvery, OptoFloatingReference,
                    OptoLevelDiffInPercent);
            }
            return base.GetModuleParameter();
        }

        // Steps run in this order: base settings, clearing the plate memory, shared Opto settings,
        // IVP-only settings, then saving. Saving comes last so the stored blob reflects the values
        // in effect after this call.
        public override void SetModuleParameter(SpectrumSourceParameter moduleParameter)
        {
            base.SetModuleParameter(moduleParameter);
            _lastPlateNumber = null;
            if (moduleParameter is GarmerioSpectrumSourceParameterBase baseParameter)
            {
                // The shared Opto settings are applied only to Garmerio or Centaurus modules. On
                // other modules they are ignored, although base settings are still applied.
                if (DriverComposableFactory.IsGarmerioComponent(Module) ||
                    DriverComposableFactory.IsCentaurusComponent(Module))
                {
                    OptoMonitorPixel = baseParameter.OptoMonitorPixel;
                    OptoPixelAverage = baseParameter.OptoPixelAverage;
                    OptoMeasBoxWidth = baseParameter.OptoMeasBoxWidth;
                    OptoSafetyInMs = baseParameter.OptoSafetyInMs;
                    OptoMeasBoxHeightInPercent = baseParameter.OptoMeasBoxHeightInPercent;
                    OptoDarkEvery = baseParameter.OptoDarkEvery;
                    OptoFloatingReference = baseParameter.OptoFloatingReference;
                    OptoLevelDiffInPercent = baseParameter.OptoLevelDiffInPercent;
                }
            }
            // The five IVP-only fields are skipped for the simulation module. They are also
            // skipped for any module that is not a Centaurus component. In those cases the
            // properties keep their previous values, even when an IVP object is passed in.
            if ((moduleParameter is GarmerioIVPSpectrumSourceParameter ivpParameter) &&
                !(Module is Spectrometer.Simulation.SimSpectrometerModule))
            {
                if (DriverComposableFactory.IsCentaurusComponent(Module))
                {
                    OptoAverageReference = ivpParameter.OptoAverageReference;
                    OptoAverageSample = ivpParameter.OptoAverageSample;
                    OptoLevelDark = ivpParameter.OptoLevelDark;
                    OptoLevelWhite = ivpParameter.OptoLevelWhite;
                    OptoMasterModule = ivpParameter.OptoMasterModule;
                }
            }

            // Called from LoadModuleParameters too. Loading therefore re-serializes the values as
            // read back from the properties, not the raw bytes that were loaded.
            SaveModuleParameters();
        }


        // Does nothing before initialization, so SerializedModuleParameters keeps its previous
        // value. The serializer is built for the runtime type of the snapshot, so the XML root
        // element is named after the IVP, IIIP or base parameter class.
        private void SaveModuleParameters()
        {
            if (IsInitialized == false)
            {
                return;
            }
            var parameters = GetModuleParameter();
            byte[] serialized;
            using (var stream = new MemoryStream())
            {
                var sourceSer = new DataContractSerializer(parameters.GetType());
                sourceSer.WriteObject(stream, parameters);
                // Flushing before ToArray makes sure all buffered bytes are included in the array.
                stream.Flush();
                serialized = stream.ToArray();
            }
            SerializedModuleParameters = new NamedByteData
            {
                Name = "SerializedModuleParameters",
                Data = serialized
            };
        }

        // Sends a stored parameter object back through SetModuleParameter. Exceptions from
        // deserialization or from applying the values propagate to Init, which logs them.
        private void LoadModuleParameters()
        {
            if (SerializedModuleParameters == null)
            {
                return;
            }
            SpectrumSourceParameter parameter;
            using (var deStream = new MemoryStream(SerializedModuleParameters.Data))
            {
                // The whole byte array is decoded as UTF-8 text only to inspect how it starts. The
                // data is then read from the byte stream, not from this string.
                var cchars = Encoding.UTF8.GetString(SerializedModuleParameters.Data);

                // The type is picked from the leading root element name. Text that does not start
                // with the IVP root element is read as the IIIP type.
                var isIVP = cchars.StartsWith("<GarmerioIVPSpectrumSourceParameter");
                var dcsIn =  new DataContractSerializer(isIVP ? typeof(GarmerioIVPSpectrumSourceParameter) : typeof(GarmerioIIIPSpectrumSourceParameter));
                // The as-cast yields null when the object read is not a SpectrumSourceParameter.
                // In that case nothing is applied.
                parameter = dcsIn.ReadObject(deStream) as SpectrumSourceParameter;               
            }
            if (parameter != null)
            {
                SetModuleParameter(parameter);
            }
        }

        // This property and every Opto property below share one pattern. Each reads or writes the
        // MeasurementParameter entry keyed by its own name, and throws NotInitializedException
        // when ModuleCommand is null.
        public ushort OptoMonitorPixel
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoMonitorPixel"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoMonitorPixel"].Value = value;
            }
        }


        public ushort OptoPixelAverage
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoPixelAverage"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoPixelAverage"].Value = value;
            }
        }


        public ushort OptoMeasBoxWidth
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoMeasBoxWidth"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoMeasBoxWidth"].Value = value;
            }
        }


        public ushort OptoSafetyInMs
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoSafetyInMs"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoSafetyInMs"].Value = value;
            }
        }


        // A float, unlike the ushort properties. Its getter casts the stored value to float.
        public float OptoMeasBoxHeightInPercent
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (float)MeasurementParameter[@"OptoMeasBoxHeightInPercent"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoMeasBoxHeightInPercent"].Value = value;
            }
        }


        public ushort OptoDarkEvery
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoDarkEvery"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoDarkEvery"].Value = value;
            }
        }


        // A bool flag stored in the same keyed entry table as the numeric settings.
        public bool OptoFloatingReference
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (bool)MeasurementParameter[@"OptoFloatingReference"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoFloatingReference"].Value = value;
            }
        }


        public float OptoLevelDiffInPercent
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (float)MeasurementParameter[@"OptoLevelDiffInPercent"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoLevelDiffInPercent"].Value = value;
            }
        }


        // When the stream is hardware accelerated and the module supports Opto average mode
        // commands, PastUpdateDefaultModuleMeasurementParameter sets this entry's limits to the
        // average range.
        public ushort OptoAverageReference
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoAverageReference"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoAverageReference"].Value = value;
            }
        }


        // Receives the same min and max limits as OptoAverageReference in
        // PastUpdateDefaultModuleMeasurementParameter.
        public ushort OptoAverageSample
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoAverageSample"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoAverageSample"].Value = value;
            }
        }


        // Set from an IVP object only on Centaurus modules that are not simulated.
        // GetModuleParameter writes it only into IVP objects.
        public ushort OptoLevelDark
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoLevelDark"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoLevelDark"].Value = value;
            }
        }

        public ushort OptoLevelWhite
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (ushort)MeasurementParameter[@"OptoLevelWhite"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoLevelWhite"].Value = value;
            }
        }

        // Stored as a byte, unlike the other ushort settings. It is set and exported only on the
        // IVP path.
        public byte OptoMasterModule
        {
            get
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                return (byte)MeasurementParameter[@"OptoMasterModule"].Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new Driver.Exceptions.NotInitializedException(UniqueID, @"Measurement parameter not usable".Localize(), Name);
                }
                MeasurementParameter[@"OptoMasterModule"].Value = value;
            }
        }

        // For hardware-accelerated streams on modules with Opto average mode support, the maximum
        // average is capped at 20, while the current value and the minimum are kept. For example,
        // a range with max 100 becomes max 20, and a range with max 10 stays at 10.
        protected override void PreUpdateDefaultModuleMeasurementParameter()
        {
            base.PreUpdateDefaultModuleMeasurementParameter();
            if (StreamIsAcceleratedByHw && 
                (Module?.SupportsOptoAverageModeCommands ?? false))
            {
                var av = ModuleCommand.AverageWithRange;
                ModuleCommand.AverageWithRange = new Core.Average(av.Value, av.Min, Math.Min(av.Max, 20u));
            }
        }

        // Runs after the base update and copies the command's average minimum and maximum onto the
        // OptoAverageSample and OptoAverageReference entries. Without this step those entries
        // would keep their own limits.
        protected override void PastUpdateDefaultModuleMeasurementParameter()
        {
            base.PastUpdateDefaultModuleMeasurementParameter();
            if (StreamIsAcceleratedByHw && 
                (Module?.SupportsOptoAverageModeCommands ?? false))
            {
                var av = ModuleCommand.AverageWithRange;
                MeasurementParameter[@"OptoAverageSample"].MinValue = av.Min;
                MeasurementParameter[@"OptoAverageSample"].MaxValue = av.Max;
                MeasurementParameter[@"OptoAverageReference"].MinValue = av.Min;
                MeasurementParameter[@"OptoAverageReference"].MaxValue = av.Max;
            }
        }

        // Returns false without a command when the module is not a Centaurus module with Garmerio
        // support.
        public bool ForceDarkInAutomaticPlateRecognition()
        {
            // Recast on every call, so a change of Module since the last call is picked up.
            _cenSpectrometerModule = Module as CenSpectrometerModule;
            if (_cenSpectrometerModule?.SupportsGarmerioCommands != true)
            {
                return false;
            }
            return _cenSpectrometerModule.ForceDarkInAutomaticPlateRecognition();
        }

        // Returns true when no plate number is stored yet or the number differs from the last one,
        // and false when it repeats. For example, the sequence 5, 5, 6 gives true, false, true.
        // Every call stores the number it was given.
        private bool DetermineIfEdgeDetected(uint plateNumber)
        {
            if (_lastPlateNumber.HasValue && (plateNumber == _lastPlateNumber))
            {
                _lastPlateNumber = plateNumber;
                return false;
            }
            _lastPlateNumber = plateNumber;
            return true;
        }
    }
}
