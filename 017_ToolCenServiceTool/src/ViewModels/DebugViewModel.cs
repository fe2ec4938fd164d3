/*
 * Runs a test-data request on the connected device and shows the returned values. StartTest builds
 * a TestDataCmd from the user's size, frame limit and mode, plus the address and device ID held by
 * the connection view model. It sends the command through that model's CenServer and writes each
 * returned value on its own line into Output.
 */
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Tool.CenServiceTool.Commands;

namespace Tool.CenServiceTool.ViewModels
{
    public class DebugViewModel : ViewModelBase
    {
        private DelegateCommand _startTestCommand;

        public uint TotalNumberOfData { get; set; }

        public ushort MaxDataPerFrame { get; set; }

        public List<byte> AvailableModes { get; private set; }
        public byte Mode { get; set; }
        public string Output { get; private set; }


        public ICommand StartTestCommand
        {
            get
            {
                if (_startTestCommand == null)
                    _startTestCommand = new DelegateCommand(StartTest);

                return _startTestCommand;
            }
        }

        /// <summary>
        /// Does nothing while disconnected. If the send fails or the status check rejects the
        /// command, it posts only an error message and Output keeps its old text.
        /// </summary>
        private void StartTest()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
                return;

            var cmdTestDataCmd = new TestDataCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false,
                Size = TotalNumberOfData,
                MaxDataPerFrame = MaxDataPerFrame,
                Mode = Mode
            };

            // send command and check whether it was successful
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdTestDataCmd) || !Utilities.ValidateCommandStatus(cmdTestDataCmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Can not test Device.", false);
                return;
            }

            Utilities.ValidateCommandStatus(cmdTestDataCmd);

            Output = string.Empty;
            // A null value list is shown as a note rather than as empty output.
            if (cmdTestDataCmd.Values != null)
            {
                foreach (var entry in cmdTestDataCmd.Values)
                {
                    Output += entry.ToString() + Environment.NewLine;
                }
            }
            else
            {
                Output = "null recived.";
            }

            // inform user about the results.
            MainWindowViewModel.Current.Messages.AddMessage("Test was successful.", false);
            OnPropertyChanged("Output");
        }


        /// <summary>
        /// Clears output and both size fields but leaves Mode as it was.
        /// </summary>
        public void ResetControls()
        {
            Output = string.Empty;
            OnPropertyChanged("Output");
            MaxDataPerFrame = 0;
            OnPropertyChanged("MaxDataPerFrame");
            TotalNumberOfData = 0;
            OnPropertyChanged("TotalNumberOfData");
        }

        public DebugViewModel()
        {
            // The only modes offered to the view are 0 and 1.
            AvailableModes = new List<byte> { 0, 1 };
        }
    }
}
