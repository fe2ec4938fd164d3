/*
 * Drives a spectrometer over the main window's Centaurus connection and shows its spectra in a
 * chart. Initialization sets simulation mode, initializes the device, reads back average and
 * integration time, and syncs the device clock. A measurement first writes the edited settings,
 * reads them back, then sends stop, start and a polled result request, and turns the result into
 * chart points. A single measurement runs inside the calling method. Continuous measurement
 * repeats the same cycle on MeasureThread until StopContinuousMeasure clears
 * IsWhileContinuousMeasurement, posting messages and chart updates through the window's
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement;
using CALREFEN.UI.WPF.ViewModels.Result;
using Tool.CenServiceTool.Commands;

namespace Tool.CenServiceTool.ViewModels
{
    public class SpectrometerViewModel : ViewModelBase
    {
        public SpectrometerViewModel()
        {
            // The labels match how WriteMeasurementResultIntoChart plots data: the array index on
            // X and the value on Y.
            SpectrumChart = new SpectrumChartViewModel
                                {
                                    XLabel = new LazyLocalizationString("Index"),
                                    YLabel = new LazyLocalizationString("Counts")
                                };
        }

        /// <summary>
        /// Each command is created on the first get and then cached, so repeated bindings receive
        /// the same instance.
        /// </summary>
        private DelegateCommand _initializeCommand;

        public ICommand InitializeCommand
        {
            get { return _initializeCommand ?? (_initializeCommand = new DelegateCommand(InitializeSpectrometer)); }
        }

        private DelegateCommand _singleMeasureCommand;

        public ICommand SingleMeasureCommand
        {
            get { return _singleMeasureCommand ?? (_singleMeasureCommand = new DelegateCommand(StartSingleMeasurement)); }
        }

        private DelegateCommand _continuousMeasureCommand;

        public ICommand ContinuousMeasureCommand
        {
            get { return _continuousMeasureCommand ?? (_continuousMeasureCommand = new DelegateCommand(StartContinuousMeasure)); }
        }

        /// <summary>
        /// Holds the worker thread of the latest continuous run. It is null until the first run and
        /// is replaced on each new start; StopContinuousMeasure uses it to wait for the run to end.
        /// </summary>
        public Thread MeasureThread { get; private set; }

        public bool IsSimulation { get; set; }

        /// <summary>
        /// The worker loop checks this flag as its stop signal. The setter raises no change
        /// notification, so callers raise ControlsEnabled and ContinuousMeasurementButtonText
        /// themselves after changing it.
        /// </summary>
        public bool IsWhileContinuousMeasurement { get; private set; }

        public bool ControlsEnabled
        {
            get { return !IsWhileContinuousMeasurement; }
        }

        public string ContinuousMeasurementButtonText
        {
            get { return IsWhileContinuousMeasurement ? "Stop" : "Continuous"; }
        }

        /// <summary>
        /// Plain auto-properties without notification: UI edits land here and SaveConfiguration
        /// writes them to the device, while code that assigns them raises OnPropertyChanged by
        /// hand.
        /// </summary>
        public double IntegrationTime { get; set; }

        public int Average { get; set; }

        public SpectrumChartViewModel SpectrumChart { get; private set; }

        /// <summary>
        /// Runs the setup steps in order: simulation mode, init, read average, read integration
        /// time, sync clock. Only a simulation-mode or init failure aborts; failed reads and clock
        /// sync only log an error and the method goes on.
        /// </summary>
        private void InitializeSpectrometer()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return; }

            var simModeCmd = new SimModeCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true,
                SimMode = (byte)(IsSimulation ? 1 : 0)
            };

            var simModeResult = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(simModeCmd);
            // A status of 0x01 or 0x7F is accepted even when ValidateCommandStatus reports
            // failure.
            var isCmdAlreadyExist = simModeCmd.Status == 0x01 || simModeCmd.Status == 0x7F;
            // Because && binds tighter than ||, this fails when execution failed, or when the
            // status is invalid and is not one of the two accepted codes.
            if (!simModeResult || !simModeCmd.ValidateCommandStatus() && !isCmdAlreadyExist)
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not set Simulation Mode.");
                return;
            }

            // Taken from the command's SimMode field after execution rather than from the earlier
            // IsSimulation value.
            IsSimulation = simModeCmd.SimMode == 1;
            OnPropertyChanged("IsSimulation");

            var initCmd = new InitCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(initCmd))
            {
                initCmd.ValidateCommandStatus();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not initialize device.");
                return;
            }

            var averageCmd = new AverageCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false // Get only.
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(averageCmd) || !averageCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get average.");
            }

            // A failed read does not stop initialization. If the command carries no Average value,
            // 1 is used.
            Average = averageCmd.Average.GetValueOrDefault(1);
            OnPropertyChanged("Average");

            var integrationTimeCmd = new IntegrationTimeCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false // Get only.
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(integrationTimeCmd) || !integrationTimeCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get Integration Time.");
            }

            // Likewise 20 is used when no integration time came back.
            IntegrationTime = integrationTimeCmd.IntegTime.GetValueOrDefault(20);
            OnPropertyChanged("IntegrationTime");

            this.SynchronizeTime();

            MainWindowViewModel.Current.Messages.AddMessage("Info: Device initialized.");
        }

        /// <summary>
        /// Reuses one TimeCmd: it is executed first with its initializer values, then its fields
        /// are overwritten with the current hour, minute and second and it is sent again. The date
        /// is sent between the two calls. Each failure only logs, so every later step still runs.
        /// </summary>
        private void SynchronizeTime()
        {
            var dateCmd = new DateCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId
            };

            var timeCmd = new TimeCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                Hour = 6,
                Minute = 0,
                Second = 0
            };

            var updateTimeAndDate = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(timeCmd);
            if (!updateTimeAndDate || !timeCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get time.");
            }

            var now = CalrefenDateTime.Now;

            // Year is cast to ushort and the other parts to byte.
            dateCmd.Day = (byte)now.Day;
            dateCmd.Month = (byte)now.Month;
            dateCmd.Year = (ushort)now.Year;
            
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(dateCmd) || !dateCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not synchronize date.");
            }

            timeCmd.Hour = (byte)now.Hour;
            timeCmd.Minute = (byte)now.Minute;
            timeCmd.Second = (byte)now.Second;

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(timeCmd) || !timeCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not synchronize time.");
            }
        }

        /// <summary>
        /// Writes Average, then IntegrationTime, and stops at the first failure, so a failed
        /// average write means the integration time is never sent. Returns true only if both writes
        /// succeed and validate.
        /// </summary>
        private bool SaveConfiguration()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return false; }

            var averageCmd = new AverageCmd {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true,
                Average = (ushort)Average
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(averageCmd) || !averageCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not set average.");
                return false;
            }

            var integrationTimeCmd = new IntegrationTimeCmd
                                     {
                                         DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                                         DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                                         IsSetCmd = true,
                                         IntegTime = IntegrationTime
                                     };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(integrationTimeCmd) || !integrationTimeCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not set Integration Time.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the settings back so the bound values show what the device holds after
        /// SaveConfiguration. Unlike InitializeSpectrometer, any failed read returns false, and the
        /// caller then skips the measurement.
        /// </summary>
        private bool LoadConfiguration()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return false; }

            var averageCmd = new AverageCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(averageCmd) || !averageCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get average.");
                return false;
            }

            Average = averageCmd.Average.GetValueOrDefault(1);
            OnPropertyChanged("Average");

            var integrationTimeCmd = new IntegrationTimeCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(integrationTimeCmd) || !integrationTimeCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get Integration Time.");
                return false;
            }

            IntegrationTime = integrationTimeCmd.IntegTime.GetValueOrDefault(20);
            OnPropertyChanged("IntegrationTime");

            return true;
        }

        private void StartSingleMeasurement()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return; }

            // Stopping first means the call can block for up to about two seconds while the worker
            // thread ends.
            if (IsWhileContinuousMeasurement)
            {
                StopContinuousMeasure();
            }

            if (!SaveConfiguration()) return;
            if (!this.LoadConfiguration()) return;

            // A stop is sent before every start. If this command cannot be executed the
            // measurement is abandoned.
            var stopMeasCmd = new StopMeasCmd {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true
            };
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(stopMeasCmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not stop measurement.");
                return;
            }

            var startMeasCmd =
                new StartMeasCmd
                    {
                        DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                        DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                        IsSetCmd = true,
                        TimeoutMs = (int)(this.IntegrationTime*this.Average) + 2000
                    };
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(startMeasCmd) || !startMeasCmd.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not start measurement.");
                return;
            }

            var measResultCmd = 
                new GetMeasResultCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    IsSetCmd = false
                };

            // Repeats the result request until MeasValues is filled. The loop is left early only
            // when ExecuteCmd itself returns false.
            while (measResultCmd.MeasValues == null) {
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(measResultCmd))
                {
                    MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get result.");
                    return;
                }
            }

            this.WriteMeasurementResultIntoChart(measResultCmd.MeasValues.Data);

            MainWindowViewModel.Current.Messages.AddMessage("Info: Measurement finished.");
        }

        /// <summary>
        /// Acts as a toggle: when a run is active the same command stops it. Otherwise the settings
        /// are saved and reloaded, tabs are disabled, and the worker is started.
        /// </summary>
        private void StartContinuousMeasure()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return; }

            if (IsWhileContinuousMeasurement)
            {
                this.StopContinuousMeasure();
                return;
            }

            if (!SaveConfiguration()) return;
            if (!this.LoadConfiguration()) return;

            MainWindowViewModel.Current.TabsEnabled = false;
            MeasureThread = new Thread(ContinuousMeasure);
            // The flag must be true before Start, or the worker's while loop could see false and
            // end at once.
            IsWhileContinuousMeasurement = true;
            MeasureThread.Start();

            OnPropertyChanged("ContinuousMeasurementButtonText");
            OnPropertyChanged("ControlsEnabled");

        }
        /// <summary>
        /// These delegates let the worker thread post calls through Dispatcher.BeginInvoke. The
        /// explicit false supplies isCode, because a dispatched delegate call does not fill in
        /// default parameter values.
        /// </summary>
        private delegate void ChartWriterDelegate(double[] data);
        private delegate void AddMessageDelegate(string message, bool isCode = false);

        /// <summary>
        /// Runs on MeasureThread and repeats stop, start and poll until
        /// IsWhileContinuousMeasurement is cleared. A cycle in progress finishes before the flag is
        /// seen again, and any failed command or lost connection ends the thread.
        /// </summary>
        private void ContinuousMeasure()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) { return; }

            while (IsWhileContinuousMeasurement)
            {
                if (!MainWindowViewModel.Current.Connection.ConnectionState) { return; }

                var stopMeasCmd = new StopMeasCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    IsSetCmd = true
                };
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(stopMeasCmd))
                {
                    // UI-bound calls go through the window's Dispatcher because this code is not
                    // running on the thread that owns the window.
                    MainWindowViewModel.Current.Window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AddMessageDelegate(MainWindowViewModel.Current.Messages.AddMessage), "Error: Can not stop measurement.", false);
                    return;
                }

                var startMeasCmd =
                    new StartMeasCmd
                        {
                            DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                            DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                            IsSetCmd = true,
                            TimeoutMs = (int)(this.IntegrationTime*this.Average) + 2000
                        };
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(startMeasCmd))
                {
                    MainWindowViewModel.Current.Window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AddMessageDelegate(MainWindowViewModel.Current.Messages.AddMessage), "Error: Can not start measurement.", false);
                    return;
                }

                var measResultCmd =
                    new GetMeasResultCmd
                    {
                        DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                        DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                        IsSetCmd = false
                    };

                while (measResultCmd.MeasValues == null) {
                    if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(measResultCmd))
                    {
                        MainWindowViewModel.Current.Window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AddMessageDelegate(MainWindowViewModel.Current.Messages.AddMessage), "Error: Can not get result.", false);
                        return;
                    }
                }

                // BeginInvoke does not wait for the chart to update, so the next cycle starts at
                // once while the UI thread draws this result.
                MainWindowViewModel.Current.Window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ChartWriterDelegate(this.WriteMeasurementResultIntoChart), measResultCmd.MeasValues.Data);
            }
        }

        /// <summary>
        /// Builds a fresh point list of index and value for each result and replaces the chart
        /// source with it. Empty data gives an empty chart. It is called directly by the single
        /// measurement and through the Dispatcher by the worker.
        /// </summary>
        private void WriteMeasurementResultIntoChart(double[] data)
        {
            var source = new List<PointViewModel>();
            for (var i = 0; i < data.Length; i++)
            {
                source.Add(new PointViewModel(i, data[i]));
            }
            this.SpectrumChart.CurrentSpectraSource = source;
            OnPropertyChanged("SpectrumChart");
        }

        /// <summary>
        /// Clears the flag so the worker leaves its loop at the next check, then blocks the caller
        /// while it waits. It polls every 250 ms for up to 2000 ms and interrupts the thread if it
        /// is still alive.
        /// </summary>
        public void StopContinuousMeasure()
        {
            if (MeasureThread == null) { return; }

            var wasMeasuring = this.IsWhileContinuousMeasurement;
            this.IsWhileContinuousMeasurement = false;
            // Returns early when there is nothing to stop, such as a second call after a completed
            // stop. If the worker died on its own while the flag was still true, wasMeasuring is
            // true, so the UI is still reset below.
            if (!MeasureThread.IsAlive && !wasMeasuring) { return; }

            var sw = new Stopwatch();
            sw.Start();
            while (MeasureThread.IsAlive && (sw.ElapsedMilliseconds < 2000))
            {
                Thread.Sleep(250);
            }
            if (MeasureThread.IsAlive)
            {
                // Interrupt makes the thread throw ThreadInterruptedException only when it is, or
                // next becomes, blocked in a wait, sleep or join.
                MeasureThread.Interrupt();
            }

            OnPropertyChanged("ContinuousMeasurementButtonText");
            OnPropertyChanged("ControlsEnabled");

            MainWindowViewModel.Current.TabsEnabled = true;

            MainWindowViewModel.Current.Messages.AddMessage(CalrefenDateTime.Now, "Info: Measurement finished.");
        }

        /// <summary>
        /// Stops any continuous run and zeroes the settings. These zeros differ from the fallbacks
        /// of 1 and 20 that are used when reading from the device.
        /// </summary>
        public void ResetControls()
        {
            SpectrumChart.CurrentSpectraSource = null;
            OnPropertyChanged("SpectrumChart");
            StopContinuousMeasure();
            IsSimulation = false;
            OnPropertyChanged("IsSimulation");
            IntegrationTime = 0;
            OnPropertyChanged("IntegrationTime");
            Average = 0;
            OnPropertyChanged("Average");
        }

        /// <summary>
        /// When connected to an address that IsModule rejects, switches to the first available
        /// address that IsModule accepts. FirstOrDefault yields 0 when none matches, and no switch
        /// happens then.
        /// </summary>
        public override void Loaded()
        {
            var connection = MainWindowViewModel.Current.Connection;
            if (!connection.ConnectionState) { return; }

            if (!ConnectionViewModel.IsModule(connection.DeviceAddress))
            {
                var deviceAddress = connection.AvailableDeviceAddresses.FirstOrDefault(x => ConnectionViewModel.IsModule(x));
                if (deviceAddress != 0)
                {
                    connection.ChangeConnectionPara(deviceAddress, 1);
                }
            }
        }
    }
}
