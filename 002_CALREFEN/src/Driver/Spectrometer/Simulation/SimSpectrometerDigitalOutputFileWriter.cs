/*
 * Extends the simulated digital output with a background thread that logs the frame's last written
 * bits to text files. The thread starts after base initialization. A shared flag, set to false at
 * deinitialization, ends its loop. Each pass appends one line to a file named after the current
 * hour and then sleeps WriteInterval seconds.
 */
using System.Linq;
using System.Threading;
using System.IO;

using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;

using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Logging;
using CALREFEN.Common.IO;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.DigitalOutputChannel, "Simulation File Writer")]
    public class SimSpectrometerDigitalOutputFileWriter : SimSpectrometerDigitalOutput
    {
        /// <summary>
        /// Loop flag shared between the device thread and the writer thread. Clearing it stops the
        /// loop once the current sleep ends.
        /// </summary>
        private bool _writeToFile;
        private Thread _writerThread;

        [Property("OutputDirectory", "OutputDirectory", "Simulation", SortOrder = DigitalInPropertySortOrder + 1)]
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Seconds between log lines: 5 by default, with a range of 1 to 300.
        /// </summary>
        [Property("WriteInterval", "WriteInterval", "Simulation", "WriteIntervalDescription", 5u, 1u, 300u, SortOrder = DigitalInPropertySortOrder + 2)]
        public uint WriteInterval { get; set; }

        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            _writeToFile = true;
            _writerThread = new Thread(WriteToFile);
            _writerThread.Start();

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            _writeToFile = false;
            // Waits at most WriteInterval milliseconds for the writer thread before base
            // deinitialization runs.
            _writerThread.Join((int)WriteInterval);

            base.PreSubcomponentsDeInit();
        }

        private void WriteToFile()
        {
            // With no output directory the thread exits at once and nothing is logged.
            if (string.IsNullOrWhiteSpace(OutputDirectory))
            {
                return;
            }

            if (!Directory.Exists(OutputDirectory))
            {
                Directory.CreateDirectory(OutputDirectory);
            }


            while (_writeToFile)
            {
                // The name holds the date and hour, so all lines written within the same hour go
                // to one file.
                var fileName = CalrefenDateTime.Now.ToString("yyyy-MM-dd-HH") + ".txt";
                if (!CalrefenFile.Exists(fileName))
                {
                    CalrefenFile.Create(fileName);
                }

                // Each line is a timestamp followed by the bits as space-separated 1s and 0s. For
                // example, three bits true, false, true end the line with "1 0 1".
                CalrefenFile.AppendAllText(Path.Combine(OutputDirectory, fileName), "\n" + CalrefenDateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + string.Join(" ", Frame.LastSetBits.Select(x => x? "1" : "0")));
                Thread.Sleep((int)WriteInterval * 1000);
            }
        }
    }
}
