/*
 * Writes a spectrometer's hardware inventory into an INI wrapper, starts a firmware update, serves
 * an info and a self-test diagnostic case, and moves linked components from one unit or device to
 * another. Each INI helper walks an index until the lookup returns null, skips entries already
 * seen and writes a count under the Device section. The diagnostic cases are created lazily with
 * fresh ids, changed by their Run methods under a lock on the case object and handed out as clones
 * taken under the same lock, so a copy is never made in the middle of a locked update. The static
 * adaption helpers unlink components from a destination and link the source's components in their
 * place, keeping destination settings where asked.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using static CALREFEN.Common.Data.OperationBehaviourMapping;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Usb;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
    {
        #region methods

        #region common

        #region hwinfo
        private void GetLampInfo(IIniFileWrapper ini)
        {
            // i counts written sections across both lamp kinds, while ji is the lookup index
            // restarted for each kind, so continuous and flash lamps share one Lamp_n numbering.
            var i = 0;
            var lamps = new List<ISpectralContinuousLampControl>();
            var ji = 0;
            while( true)
            {
                // Lookup runs from index 0 upward and the first null ends the scan; a lamp
                // returned for several indices is written only once thanks to the Contains check.
                var lamp = GetContinousLamp( ji++, 0);
                if (lamp == null)
                    break;

                if (lamps.Contains(lamp))
                    continue;
                lamps.Add(lamp);
                var iniSection = string.Format("Lamp_{0}", i++);
                ini.WriteIniValue(iniSection, "Type", "Continous");
                lamp.WriteHardwareInfoToIni(ini, iniSection);
            }

            var fLamps = new List<ISpectralFlashLampControl>();
            ji = 0;
            while( true)
            {
                var lamp = GetFlashLamp(ji++, 0);
                if (lamp == null)
                    break;

                if (fLamps.Contains(lamp))
                    continue;
                fLamps.Add(lamp);
                // Numbering continues from the continuous lamps: with two continuous lamps and one
                // flash lamp the sections are Lamp_0, Lamp_1 (Continous) and Lamp_2 (Flash).
                var iniSection = string.Format("Lamp_{0}", i++);
                ini.WriteIniValue(iniSection, "Type", "Flash");
                lamp.WriteHardwareInfoToIni(ini, iniSection);
            }

            // i equals the number of distinct lamps written, 3 in the example above.
            ini.WriteIniValue("Device", "Lamps", i.ToString());
        }

        private void GetMultiplexerInfo(IIniFileWrapper ini)
        {
            var i = 0;
            var muxs = new List<ISpectralMultiplexerControl>();
            while( true)
            {
                // The loop stops at the first index for which no multiplexer is returned.
                var mux = GetMultiplexer( i++, 0);
                if (mux == null)
                    break;

                if (muxs.Contains(mux))
                    continue;
                muxs.Add(mux);
                // i has already been incremented, so i - 1 is the lookup index of this
                // multiplexer. The section number therefore follows the index, not the position in
                // muxs: lookups A, A, B give Mux_0 and Mux_2, with Multiplexers = 2.
                var iniSection = string.Format("Mux_{0}", i - 1);
                mux.WriteHardwareInfoToIni(ini, iniSection);
            }

            ini.WriteIniValue("Device", "Multiplexers", muxs.Count.ToString());
        }

        private void GetDiginInfo(IIniFileWrapper ini)
        {
            var i = 0;
            var digins = new List<IDigitalInputChannel>();
            while( true)
            {
                // Same scan as for multiplexers: stop at the first null, write each distinct input
                // once, named after its lookup index.
                var digin = GetDigin( i++);
                if (digin == null)
                    break;

                if (digins.Contains(digin))
                    continue;
                digins.Add(digin);
                var iniSection = string.Format("DigIn_{0}", i - 1);
                digin.WriteHardwareInfoToIni(ini, iniSection);
            }

            ini.WriteIniValue("Device", "Digins", digins.Count.ToString());
        }

        private void GetDigoutInfo(IIniFileWrapper ini)
        {
            var i = 0;
            var digouts = new List<IDigitalOutputChannel>();
            while( true)
            {
                // Same scan as for digital inputs, applied to digital outputs.
                var digout = GetDigout( i++);
                if (digout == null)
                    break;

                if (digouts.Contains(digout))
                    continue;
                digouts.Add(digout);
                var iniSection = string.Format("DigOut_{0}", i - 1);
                digout.WriteHardwareInfoToIni(ini, iniSection);
            }

            ini.WriteIniValue("Device", "Digouts", digouts.Count.ToString());
        }
        #endregion

        /// <summary>
        /// Empty hook; a derived device overrides it to add frame interface details to the INI.
        /// </summary>
        public virtual void GetFrameInterfaceInfo(IIniFileWrapper ini)
        {
        }

        public virtual void GetDeviceInfo(IIniFileWrapper ini)
        {
            var iniSectionDevice = "Device";
            ini.WriteIniValue(iniSectionDevice, "Description", Name);
            ini.WriteIniValue(iniSectionDevice, "Address", DeviceAddress);

            // Serial is taken from the module at 0, 0; the key is left out when that module or its
            // serial is null.
            var module = GetModule(0, 0);
            if (module != null && module.DeviceSerial != null)
            {
                ini.WriteIniValue(iniSectionDevice, "Serial", module.DeviceSerial);
            }
            // Derived hardware details go into the same Device section as the description, address
            // and serial.
            WriteHardwareInfoToIni( ini, iniSectionDevice);
        }

        public void UpdateFirmwareFromFwxFile( string fwxFile, IProgressDisplay progressDisplay, bool checkMatchingProduct, DeviceConnectionType connectionType, string deviceAddress, string deviceSerial, FirmwareUpdateMode mode)
        {
            // The check comes first, so nothing is deinitialized when the connection type is
            // Undefined.
            if( connectionType == DeviceConnectionType.Undefined)
                throw new OmcCmdlineException( "Firmware update not supported for unknown connection type", OmcCmdlineErrors.NotSupported);
            // An initialized device is deinitialized before the update service is created; this
            // method does not initialize it again afterwards.
            if( IsInitialized)
                DeInit();
            var usFirmwareUpdate = new CenUpdateService();
            usFirmwareUpdate.UpdateComponents( connectionType, deviceAddress, fwxFile, deviceSerial, 1, 60*1000, 7*1000, mode, checkMatchingProduct, progressDisplay, null);
        }
        #endregion

        #region Unclassified

        /// <summary>
        /// Gets a value indicating whether manual external referencing is generally allowed for this device.
        /// </summary>
        /// <remarks>
        /// Manual external reference measurements might not be possible for various reasons, e.g. when no
        /// reference lamp is installed or the device does not support it; this property indicates
        /// what shall be checked on device level, not at runtime.</remarks>
        public virtual bool AllowExternalReferencing { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether manual reset of the operating hours value for lamps is generally allowed on this device.
        /// </summary>
        public virtual bool AllowLampOperatingHoursReset { get { return true; } }

        #endregion

        #region IDiagnosticCaseProvider
        /// <inheritdoc />
        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            // Info
            if (InfoDiagnosticCase == null)
            {
                // Created on first request with a new Guid. Later calls reuse this instance, so
                // its Id stays fixed and GetDiagnosticCase can find it.
                InfoDiagnosticCase = new DeviceInfoDiagnosticCase
                {
                    Header = "{0} - {1}".Localize("Device", Name),
                    TimeStamp = CalrefenDateTime.UtcNow,
                    Id = Guid.NewGuid()
                };
            }

            DiagnosticCaseCollection dcc;
            // The clone is taken under the lock RunInfoDiagnosticCase holds while writing, so
            // callers get a copy that later runs do not change.
            lock (InfoDiagnosticCase)
            {
                dcc = new DiagnosticCaseCollection
                {
                    InfoDiagnosticCase.Clone()
                };
            }

            return dcc;
        }

        /// <inheritdoc />
        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            if (TestDiagnosticCase == null)
            {
                var id = Guid.Empty;
                // DeviceId is the UniqueID of the first direct child measurement unit. If there is
                // none, the first measurement unit of a child device is used. With neither, it
                // stays Guid.Empty.
                if (GetChildComponents().OfType<IMeasurementUnit>().Any())
                {
                    id = GetChildComponents().OfType<IMeasurementUnit>().First().UniqueID;
                }
                else if (GetChildComponents().OfType<IDevice>().Any())
                {
                    if (GetChildComponents().OfType<IDevice>().SelectMany(x => x.GetChildComponents().OfType<IMeasurementUnit>()).Any())
                    {
                        id = GetChildComponents().OfType<IDevice>().SelectMany(x => x.GetChildComponents().OfType<IMeasurementUnit>()).First().UniqueID;
                    }
                }

                TestDiagnosticCase = new DeviceTestDiagnosticCase
                {
                    Header = "{0} - {1}".Localize("Device", Name),
                    DeviceId = id,
                    TimeStamp = CalrefenDateTime.UtcNow,
                    Id = Guid.NewGuid()
                };
            }

            DiagnosticCaseCollection dcc;
            // Same snapshot rule as for the info case: clone under the lock RunTestDiagnosticCase
            // uses.
            lock (TestDiagnosticCase)
            {
                dcc = new DiagnosticCaseCollection
                {
                    TestDiagnosticCase.Clone()
                };
            }

            return dcc;
        }

        /// <inheritdoc />
        public DiagnosticCase GetDiagnosticCase(Guid id)
        {
            // Info
            if (InfoDiagnosticCase != null && InfoDiagnosticCase.Id == id)
            {
                // Matching is by Id only; the info case is checked before the test case.
                DiagnosticCase ohdc;
                lock (InfoDiagnosticCase)
                {
                    ohdc = InfoDiagnosticCase.Clone();
                }

                return ohdc;
            }

            if (TestDiagnosticCase != null && TestDiagnosticCase.Id == id)
            {
                DiagnosticCase ohdc;
                lock (TestDiagnosticCase)
                {
                    ohdc = TestDiagnosticCase.Clone();
                }

                return ohdc;
            }

            // Also reached while both cases are still null, before either Get...Entries method has
            // created them.
            return null;
        }

        /// <inheritdoc />
        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
        {
            // Info
            if (InfoDiagnosticCase != null && InfoDiagnosticCase.Id == id)
            {
                lock (InfoDiagnosticCase)
                {
                    // The text file is built under the lock, so IP address, serial and Found come
                    // from the same run.
                    var dataList = new NamedByteDataCollection
                    {
                        DiagnosticCaseProviderUtils.CreateTextFile("Device Information.txt", new[]
                        {
                            "IP Address : " + InfoDiagnosticCase.IPAddress,
                            "Serial     : " + InfoDiagnosticCase.Serial,
                            $"Found      : {InfoDiagnosticCase.Found}"
                        })
                    };
                    return dataList;
                }
            }

            if (TestDiagnosticCase != null && TestDiagnosticCase.Id == id)
            {
                lock (TestDiagnosticCase)
                {
                    // Each entry becomes one line: the localized header left-aligned in 30
                    // characters, then the message and Ok in parentheses (True, False, or empty
                    // when Ok is null). Entries?. passes null instead of throwing when Entries is
                    // null.
                    var dataList = new NamedByteDataCollection
                    {
                        DiagnosticCaseProviderUtils.CreateTextFile("Device Test Information.txt",
                            TestDiagnosticCase.Entries?.Select(x => $"{x.Header.Localize(),-30} : {x.Message} ({x.Ok})").ToArray())
                    };
                    return dataList;
                }
            }

            return null;
        }

        public void RunDiagnosticCase(Guid id)
        {
            // The helper's bool result decides the fallback; the test case is tried only when the
            // info call returns false. The lambda lets the helper store its token source in the
            // matching field.
            if (!DiagnosticCaseProviderUtils.RunDiagnosticCase(id, InfoDiagnosticCase, RunInfoDiagnosticCase, _infoDiagnosticCaseRunCancellationTokenSource, cts => _infoDiagnosticCaseRunCancellationTokenSource = cts))
            {
                DiagnosticCaseProviderUtils.RunDiagnosticCase(id, TestDiagnosticCase, RunTestDiagnosticCase, _testDiagnosticCaseRunCancellationTokenSource, cts => _testDiagnosticCaseRunCancellationTokenSource = cts);
            }
        }

        public void StopDiagnosticCase(Guid id)
        {
            // Same order as RunDiagnosticCase: the info case first, then the test case if the
            // first call returns false.
            if (!DiagnosticCaseProviderUtils.StopDiagnosticCase(id, InfoDiagnosticCase, _infoDiagnosticCaseRunCancellationTokenSource))
            {
                DiagnosticCaseProviderUtils.StopDiagnosticCase(id, TestDiagnosticCase, _testDiagnosticCaseRunCancellationTokenSource);
            }
        }

        #region Info
        protected DeviceInfoDiagnosticCase InfoDiagnosticCase { get; set; }

        protected virtual void RunInfoDiagnosticCase(CancellationToken cancellationToken)
        {
            lock (InfoDiagnosticCase)
            {
                // All fields are set under one lock, so a clone never mixes values from two runs.
                InfoDiagnosticCase.IPAddress = DeviceAddress;
                InfoDiagnosticCase.Serial = GetModule(0, 0)?.DeviceSerial;

                // Availability is refreshed before Found is computed, so Found reflects the state
                // at this run and not a stale IsAvailable.
                UpdateAvailability();

                // Found needs both an initialized driver and an availability other than
                // NotAvailable.
                InfoDiagnosticCase.Found = IsInitialized && IsAvailable != DeviceAvailableState.NotAvailable;
                InfoDiagnosticCase.State = DiagnosticCaseState.Completed;
                InfoDiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;
            }
        }
        #endregion

        #region Test
        protected DeviceTestDiagnosticCase TestDiagnosticCase { get; set; }

        protected virtual void RunTestDiagnosticCase(CancellationToken cancellationToken)
        {
            lock (TestDiagnosticCase)
            {
                TestDiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;

                // An uninitialized device fails at once; Entries is left as it was, without new
                // test readings.
                if (!IsInitialized)
                {
                    TestDiagnosticCase.State = DiagnosticCaseState.Failed;
                    return;
                }

                // One entry per unit with Ok null, so Entries[i] belongs to MeasurementUnits[i] in
                // the loop below.
                TestDiagnosticCase.Entries = new CheckListEntryCollection();
                foreach (var unit in MeasurementUnits)
                {
                    TestDiagnosticCase.Entries.Add(new CheckListEntry {Header = "Test reading on {0}".Localize(unit.Name), Ok = null});
                }
            }

            // Reads run outside the lock, so the case can be cloned while a read is in progress;
            // the lock is taken only to record each result.
            for (var i = 0; i < MeasurementUnits.Count; i++)
            {
                // assumption is that each unit is created by an individual frame and that all available sensors will be read

                var unit = MeasurementUnits[i] as ISpectralMeasurementUnit;
                try
                {
                    var backup = MeasurementUnits[i].GetUnitParameter().ToSpectralUnitParameter();
                    // A unit that is not an ISpectralMeasurementUnit is skipped. Its entry keeps
                    // Ok null, which the final check counts as not ok.
                    if (unit == null) continue;
                    // Triggering is switched off so the read does not wait for an external
                    // trigger. The parameters are restored after the read, whether it succeeds
                    // or throws.
                    MeasurementUnits[i].TriggerMode = TriggerMode.None;
                    try
                    {
                        MeasurementUnits[i].Read();
                    }
                    finally
                    {
                        // Restoring in finally puts the backed-up parameters back even when Read
                        // throws. An exception from SetUnitParameter also reaches the catch below.
                        MeasurementUnits[i].SetUnitParameter(backup);
                    }

                    lock (TestDiagnosticCase)
                    {
                        TestDiagnosticCase.Entries[i].Ok = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure marks only this unit's entry and the loop goes on with the next
                    // unit.
                    Logger.Error(ex);
                    lock (TestDiagnosticCase)
                    {
                        TestDiagnosticCase.Entries[i].Ok = false;
                        TestDiagnosticCase.Entries[i].Message = ex.Message;
                    }
                }
            }

            lock (TestDiagnosticCase)
            {
                // Completed only when every entry has Ok true; null or false gives Failed. With no
                // measurement units All is true on the empty list, so the state is Completed.
                TestDiagnosticCase.State = TestDiagnosticCase.Entries.All(x => x.Ok.GetValueOrDefault()) ? DiagnosticCaseState.Completed : DiagnosticCaseState.Failed;
            }
        }
        #endregion

        #endregion

        #region common adaption
        /// <summary>
        /// Each flag adds one channel. Silicon-interface and digital-IO temperatures link to
        /// moduleFrame, and lamp temperature and voltage link to lampFrame. Each channel is first
        /// linked to its frame, then the unit is linked to the channel. With both lamp flags false,
        /// lampFrame is not used.
        /// </summary>
        public static void AddNumericalChannels( ISpectralMeasurementUnit unit, ICenFrame moduleFrame, ICenFrame lampFrame, bool temperatureSi, bool temperatureDio, bool temperatureLamp, bool voltageLamp)
        {
            if( temperatureSi)
            {
                IComposable siTempChannel = new CenSpectrometerInterfaceTemperatureChannel();
                siTempChannel.AddLink( moduleFrame, false);
                unit.AddLink( siTempChannel, false);
            }

            if( temperatureDio)
            {
                IComposable dioTempChannel = new CenDigitalIoBoardTemperatureChannel();
                dioTempChannel.AddLink( moduleFrame, false);
                unit.AddLink( dioTempChannel, false);
            }

            if( temperatureLamp)
            {
                IComposable lampTempChannel = new CenLampControllerTemperatureChannel();
                lampTempChannel.AddLink( lampFrame, false);
                unit.AddLink( lampTempChannel, false);
            }

            if( voltageLamp)
            {
                IComposable lampVoltageChannel = new CenLampControllerVoltageChannel();
                lampVoltageChannel.AddLink( lampFrame, false);
                unit.AddLink( lampVoltageChannel, false);
            }
        }

        protected static void AdaptNumericalInputs( ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit, IEnumerable<Type> retainedTypes = null)
        {
            // Types are matched exactly with GetType(), so a subclass of a retained type is not
            // retained.
            var retainedSensors = (retainedTypes != null) ? destUnit.NumericalInputChannels.Where( x => retainedTypes.Any( y => x.GetType() == y)).ToList() : new List<INumericalInputChannel>();
            // The removal walks a copy of the channel list made first, so RemoveLink does not
            // change the sequence being enumerated.
            new ComposableCollection<INumericalInputChannel>( destUnit.NumericalInputChannels).ForEach( x => destUnit.RemoveLink( x));

            // The result follows the source order. Example with retained type T: destination had
            // T1 and A, source has T2, B and T3, so the destination ends with T1 and B. A retained
            // channel is dropped if the source has no channel of its type.
            foreach( var numIn in srcUnit.NumericalInputChannels)
            {
                var typeDI = numIn.GetType();
                if( retainedTypes?.Any( x => x == typeDI) ?? false)
                {
                    foreach( var retainedDev in retainedSensors.Where( x => x.GetType() == typeDI))
                    {
                        // The Contains check stops a retained channel from being added twice when
                        // the source has several channels of its type.
                        if( !destUnit.NumericalInputChannels.Contains(retainedDev))
                            destUnit.AddLink( retainedDev, false);
                    }
                }
                else
                {
                    destUnit.AddLink( numIn, false);
                }
            }
        }

        protected static void AdaptSpectrumSources( ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit, bool includeMuxs = true, bool includeLamps = true)
        {
            foreach (var srcSs in srcUnit.SpectrumSources)
            {
                // The destination source is paired by equal SpectralType and SpectralRange; the
                // first match is used.
                var destSs = destUnit.SpectrumSources.FirstOrDefault(p => p.SpectralType == srcSs.SpectralType && p.SpectralRange == srcSs.SpectralRange);
                #region Replace Module
                destSs.ReplaceLink(destSs.Module, srcSs.Module);
                #endregion

                #region Replace Muxs
                if (includeMuxs)
                {
                    // store current destSs mux settings
                    var muxSettingsDest = destSs.OperationBehaviourMapping.MultiplexerSettings.Select(x => x.Behaviour).ToArray();

                    // replace all muxs
                    new ComposableCollection<ISpectralMultiplexerControl>(destSs.Multiplexers).ForEach(x => destSs.RemoveLink(x));
                    foreach (var srcMux in srcSs.Multiplexers)
                    {
                        destSs.AddLink(srcMux, false);
                    }

                    // keep destSs settings
                    for (var i = 0; i < destSs.OperationBehaviourMapping.MultiplexerSettings.Count; i++)
                    {
                        // Behaviours are put back by position, so setting i gets the behaviour
                        // saved from position i. Example: [A, B] before two new multiplexers gives
                        // [A, B] again. The mapping must not have more settings after the swap
                        // than before.
                        destSs.OperationBehaviourMapping.MultiplexerSettings[i].Behaviour = muxSettingsDest[i];
                    }
                }
                #endregion

                #region Replace Lamps
                // Only continuous lamps are swapped here; the saved lamp behaviours are restored
                // by position as for the multiplexers.
                if (includeLamps)
                {
                    // store current destSs settings 
                    var lampSettingsDest = destSs.OperationBehaviourMapping.LampSettings.Select(x => x.Behaviour).ToArray();

                    // replace all Lamps
                    new ComposableCollection<ISpectralContinuousLampControl>(destSs.ContinuousLamps).ForEach(x => destSs.RemoveLink(x));
                    foreach (var srcLamp in srcSs.ContinuousLamps)
                    {
                        destSs.AddLink(srcLamp, false);
                    }

                    // keep destSs settings
                    for (var i = 0; i < destSs.OperationBehaviourMapping.LampSettings.Count; i++)
                    {
                        destSs.OperationBehaviourMapping.LampSettings[i].Behaviour = lampSettingsDest[i];
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Every digital input and output link of destDev is replaced by the source device's
        /// channels, in source order; the channel objects themselves are linked, not copied.
        /// </summary>
        protected static void AdaptDios( ISpectrometerDevice srcDev, ISpectrometerDevice destDev)
        {
            new ComposableCollection<IDigitalInputChannel>(destDev.DigitalInputChannels).ForEach(x => destDev.RemoveLink(x));
            foreach (var digIn in srcDev.DigitalInputChannels)
            {
                destDev.AddLink(digIn, false);
            }

            new ComposableCollection<IDigitalOutputChannel>(destDev.DigitalOutputChannels).ForEach(x => destDev.RemoveLink(x));
            foreach (var digOut in srcDev.DigitalOutputChannels)
            {
                destDev.AddLink(digOut, false);
            }
        }
        #endregion
        #endregion
    }
}
