using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Simulated Profibus communication. Can read from and print to files.
    /// </summary>
    [ComposableType(ComposableKind.InitializationDependency, "SimBeckhoffBuslinkInterface", "SimulatedBuslinkComposable")]
    public class SimBuslink : BuslinkBase
    {
        #region Members
        /// <summary>
        /// Every simulated read returns, and every output record holds, exactly this many bytes.
        /// </summary>
        private const int BusSize = 64;
        private const char Separator = ' ';
        private readonly ReaderWriterLockSlim _outputLock = new ReaderWriterLockSlim();

        private Thread _inputReaderThread;
        /// <summary>
        /// Key is the data line index from 0; the header line of the file is skipped.
        /// </summary>
        private Dictionary<int, byte[]> _input;
        private byte[] _output;

        private int _currentLine;
        private string _outputFile;

        private bool _stopReadingLines;
        #endregion

        #region Enums
        /// <summary>
        /// Input/Output Format.
        /// </summary>
        public enum NumberFormat
        {
            /// <summary>
            /// Binary format.
            /// </summary>
            Binary = 2,

            /// <summary>
            /// Decimal format.
            /// </summary>
            Decimal = 10,

            /// <summary>
            /// Hexadecimal format.
            /// </summary>
            Hexadecimal = 16
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public SimBuslink()
        {
            Name = "SimulatedBuslinkComposable".Localize();
        }
        #endregion

        #region Overrides of BuslinkBase
        /// <summary>
        /// The object type used by the drivers using this buslink
        /// </summary>
        protected override BusChannelType BusChannelType => BusChannelType.ByteArray;
        #endregion

        #region Properties - Output
        /// <summary>
        /// Output folder for simulated outputs from this module.
        /// </summary>
        [Property("OutputFolder", "SimulatedBeckhoffBuslinkOutputFolderConfiguration", "Output", "",
            "",
            EditorType = EditorType.DirectoryPath,
            SortOrder = 2001)]
        public string OutputFolder { get; set; }

        /// <summary>
        /// Determines the format of the output.
        /// </summary>
        [Property("OutputFormat", "SimulatedBeckhoffBuslinkOutputFormatConfiguration", "Output", "",
            NumberFormat.Hexadecimal,
            SortOrder = 2002)]
        public NumberFormat OutputFormat { get; set; }
        #endregion

        #region Properties - Input
        /// <summary>
        /// Input file.
        /// </summary>
        [Property("InputFile", "SimulatedBeckhoffBuslinkInputFileConfiguration", "Input", "",
            null,
            EditorType = EditorType.File,
            FileExtensions = new[] { "Text Files", "txt" },
            SortOrder = 1001)]
        public NamedByteData InputFile { get; set; }

        /// <summary>
        /// Determines the format of the input.
        /// </summary>
        [Property("InputFormat", "SimulatedBeckhoffBuslinkInputFormatConfiguration", "Input", "",
            NumberFormat.Hexadecimal,
            SortOrder = 1002)]
        public NumberFormat InputFormat { get; set; }

        /// <summary>
        /// Simulated input read speed.
        /// </summary>
        [Property("InputSpeed", "SimulatedBeckhoffBuslinkInputSpeedMsConfiguration", "Input", "",
            1000, // 1000 ms
            100, //Minimum 100 ms
            60 * 1000, //Maximum one min.
            SortOrder = 1003)]
        public uint InputSpeed { get; set; }
        #endregion

        #region InitializableComposableBase
        /// <summary>
        /// Called after init. Will initialize variables.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // Both registration checks run before the file threads start, so unregistered access
            // fails at init rather than at the first read.
            GetAvailableChannels();
            CheckRegisteredComposables(true);
            CheckRegisteredComposables(false);
            // Without an input file there is no output buffer either, so writes are dropped and
            // reads return all zeros.
            if (NamedByteData.HasData(InputFile))
            {
                _output = new byte[BusSize];
                PrepareOutputFile();
                ReadInputFile();
                _stopReadingLines = false;
                // Advances the current input line every InputSpeed milliseconds until deinit sets
                // the stop flag.
                _inputReaderThread = new Thread(SetCurrentLine);
                _inputReaderThread.Start();
            }

            return true;
        }

        /// <summary>
        /// Called befor deinit
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            base.PreSubcomponentsDeInit();
            _stopReadingLines = true;
            // Interrupt wakes the thread from its sleep so it ends without waiting out up to one
            // minute.
            _inputReaderThread?.Interrupt();
            _inputReaderThread = null;
        }
        #endregion

        #region Expose Read/Write Functions
        /// <summary>
        /// Read process data.
        /// </summary>
         protected override byte[] ReadProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            if (buslinkObjectAttributes.ObjectType == BusChannelType.ByteArray && buslinkObjectAttributes.RegisteredComposable == null)
                throw new ArgumentException("Unregistered access to profibus in '" + Name + "'.");

            var retData = new byte[BusSize];
            // The line is copied in at the start of a zeroed buffer: shorter lines leave trailing
            // zeros, and lines longer than the bus size throw.
            _input?[_currentLine]?.CopyTo(retData, 0);
            return retData;
        }

        /// <summary>
        /// Write process data.
        /// </summary>
        protected override void WriteProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data, uint offset)
        {
            if (buslinkObjectAttributes.ObjectType == BusChannelType.ByteArray && buslinkObjectAttributes.RegisteredComposable == null)
                throw new ArgumentException("Unregistered access to profibus in " + Name);

            if (_output == null)
                return;

            //Copy new data into the output array 
            data.CopyTo(_output, (int)offset);
            if (_outputFile == null)
                return;

            // Each write appends the whole output image as one new line, not just the bytes that
            // changed.
            var msg = "\r\n" + ConvertToOutputString(_output);
            _outputLock.EnterWriteLock();
            try
            {
                CalrefenFile.AppendAllText(_outputFile, msg);
            }
            catch (Exception)
            {
                //the file was open. Nevermind, it's only a simulation.
            }
            finally
            {
                _outputLock.ExitWriteLock();
            }
        }
        #endregion

        #region Overrides - Private functions

        /// <summary>
        /// Create a list with all legal channels/slots for this Buslink.
        /// </summary>
        protected override void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels)
        {
            // ByteSize 64 = bus size
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.In,
                ObjectType = BusChannelType.ByteArray,
                ByteSize = BusSize,
                PortNumber = 0,
                ClampNumber = 0
            });
            // Single-byte input on the state subkey, separate from the 64-byte process image.
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.In,
                ObjectType = BusChannelType.ByteArray,
                ByteSize = 1,
                PortNumber = 0,
                ClampNumber = 0,
                Subkey = StateSubkey
            });
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.Out,
                ObjectType = BusChannelType.ByteArray,
                ByteSize = BusSize,
                PortNumber = 0,
                ClampNumber = 0
            });

            // KL1408, Port 1
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.In,
                ObjectType = BusChannelType.Bool,
                ByteSize = 1,
                PortNumber = 1,
                ClampNumber = 1
            });
            // KL2408, Port 1
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.Out,
                ObjectType = BusChannelType.Bool,
                ByteSize = 1,
                PortNumber = 1,
                ClampNumber = 2
            });
            // Clamp 3
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.In,
                ObjectType = BusChannelType.Short,
                ByteSize = 2 * 2,
                PortNumber = 1,
                ClampNumber = 3
            });
            // KL4002, Clamp 4
            listChannels.Add(new BeckhoffBuslinkObjectAttributes
            {
                Direction = BusDirection.Out,
                ObjectType = BusChannelType.Short,
                ByteSize = 2 * 2,
                PortNumber = 1,
                ClampNumber = 4
            });
        }

        /// <summary>
        /// Get bus state error message.
        /// </summary>
        /// <param name="busStatus"></param>
        /// <returns></returns>
        public override LocalizableText GetBusErrorMessage(int busStatus)
        {
            return null;
        }
        /// <summary>
        /// We do not want to see the bus error messages.
        /// </summary>
        public override bool ShouldShowErrorMessage(int busStatus)
        {
            return false;
        }

        public override bool CheckBusIsAvailable(int busStatus)
        {
            return busStatus == 0;
        }
        #endregion

        #region Reading/Writing streams
        /// <summary>
        /// Creates the output file and writes the initial value into it.
        /// </summary>
        private void PrepareOutputFile()
        {
            // Without an output folder no output file is written.
            if (string.IsNullOrEmpty(OutputFolder))
                return;

            if (!Directory.Exists(OutputFolder))
                Directory.CreateDirectory(OutputFolder);

            // A second-resolution timestamp keeps runs apart; two inits in the same second share
            // one file name.
            _outputFile = Path.Combine(OutputFolder, "BeckhoffBuslinkOut_" + CalrefenDateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt");
            var initialData = new byte[BusSize];
            // Filled with 1..64 so the first line of the file is a recognizable marker, not real
            // process data.
            for (var i = 0; i < BusSize; i++)
            {
                //initialize with numbers 1 - busSize
                initialData[i] = (byte)(i + 1);
            }
            var msg = ConvertToOutputString(initialData);
            
            _outputLock.EnterWriteLock();
            try
            {
                // The first write replaces the file contents; later records are appended by
                // WriteProcessDataInternal.
                CalrefenFile.WriteAllText(_outputFile, msg);
            }
            catch (Exception)
            {
                //the file was open. Nevermind, it's only a simulation.
            }
            finally
            {
                _outputLock.ExitWriteLock();
            }
        }
        #endregion

        #region Input Properties
        /// <summary>
        /// Copy the data from the input file to a dictionary and close the file.
        /// </summary>
        private void ReadInputFile()
        {
            var localInputFile = InputFile.SaveToTempDir();
            try
            {
                _input = new Dictionary<int, byte[]>();

                using (var streamReader = new StreamReader(localInputFile))
                {
                    string line;
                    // Starting at -1 drops the first line as headings and makes the second line
                    // key 0.
                    var count = -1;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        if (count != -1)
                        {   // Because the first line is supposed to contain the column headings we don't use it.
                            _input.Add(count, ConvertToByteArray(line));
                        }

                        count++;
                    }
                }
            }
            finally
            {
                CalrefenFile.Delete(localInputFile);
            }
        }

        /// <summary>
        /// Convert a byte array to the output string.
        /// </summary>
        private string ConvertToOutputString(IEnumerable<byte> value)
        {
            switch (OutputFormat)
            {
                case NumberFormat.Binary:
                    // Each byte is padded to a fixed width for its base (8 binary, 3 decimal, 2
                    // hex digits), so the columns line up; for example 10 prints as 00001010, 010
                    // or 0a.
                    return value.Aggregate(string.Empty, (current, bytes) => current + Convert.ToString(bytes, 2).PadLeft(8, '0') + " ").Trim(Separator);
                case NumberFormat.Decimal:
                    return value.Aggregate(string.Empty, (current, bytes) => current + Convert.ToString(bytes, 10).PadLeft(3, '0') + " ").Trim(Separator);
                case NumberFormat.Hexadecimal:
                    return value.Aggregate(string.Empty, (current, bytes) => current + Convert.ToString(bytes, 16).PadLeft(2, '0') + " ").Trim(Separator);
                default:
                    throw new ArgumentOutOfRangeException("OutputFormat");
            }
        }

        /// <summary>
        /// Convert a string to the input byte array.
        /// </summary>
        private byte[] ConvertToByteArray(string value)
        {
            // Values must be separated by single spaces; a double space or a trailing space gives
            // an empty field, and Convert.ToByte throws on it.
            var textData = value.Split(Separator);
            var data = new byte[textData.Length];
            for (var i = 0; i < textData.Length; i++)
            {
                data[i] = Convert.ToByte(textData[i], (int)InputFormat);
            }
            return data;
        }

        /// <summary>
        /// Read a new line from the input file at a configured speed.
        /// </summary>
        private void SetCurrentLine()
        {
            while (!_stopReadingLines)
            {
                // Wraps to line 0 after the last line; an empty file makes Count - 1 equal -1, so
                // the index keeps rising and reads then fail with a missing key.
                _currentLine = _input == null || _currentLine == _input.Count - 1 ? 0 : _currentLine + 1;
                try
                {
                    Thread.Sleep((int)InputSpeed);
                }
                catch (ThreadInterruptedException)
                {
                    // Deinit wakes the thread to end it.
                    return;
                }
            }
        }
        #endregion
    }
}
