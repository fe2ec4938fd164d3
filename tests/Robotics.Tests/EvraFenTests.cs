/*
 * Tests for the EvraFen services: the holiday calendar, saving and reloading quality data
 * protocols, reading protocol folders, printing ZPL labels over TCP, reading Excel sheets, judging
 * range results and process timeouts. Each test runs in a fresh temp directory made by the
 * constructor and deleted with its contents by Dispose. The protocol test swaps the external PDF
 * converter for a shell script that copies the HTML, so the filled template can be read back as
 * text. The label test stands in for the printer with a loopback TCP listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using EvraFen.QualityData.IniFileData;
using EvraFen.QualityData.Services;
using EvraFen.ReportGenerator;
using EvraFen.Services;
using EvraFen.VeltevikFile;
using EvraFen.ZplLabelPrint;
using EvraFen.ZplLabelPrint.ZplLabels;
using OfficeOpenXml;
using Xunit;

namespace Robotics.Tests
{
    public class EvraFenTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so the Guid suffix gives each test its own folder
        /// and parallel tests never share files.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "EvraFenTests_" + Guid.NewGuid().ToString("N"));

        public EvraFenTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void PublicHolidaysOfAYearWithAscensionOnMayFirstAreListed()
        {
            var service = new PublicHolidayService();

            // In 2008 Easter Sunday fell on 23 March, so Ascension (39 days later) landed on 1
            // May. The test expects that date to be a holiday and the Friday after it to be a day
            // off.
            Assert.True(service.IsPublicHoliday(new DateTime(2008, 5, 1)));
            Assert.True(service.IsDayOff(new DateTime(2008, 5, 2)));
        }

        [Fact]
        public void QualityDataProtocolIsWrittenAndReadBack()
        {
            var date = new DateTime(2024, 5, 17, 13, 45, 12);
            var testData = new TestDataIni { IniSection = 5, Identifier = "qv5_0", Name = "Photometric noise" };
            // 0.0015 against LessOrEqual 0.002 passes, which is why the protocol shows the Ok
            // status and the reloaded result reads Passed.
            testData.TestResultsList.Add(new DoubleTestResultIni
            {
                IniResultId = 1, IniResultSubId = 1, Identifier = "Qv5_std", Name = "Noise",
                ComparisonOperator = ComparisonOperator.LessOrEqual, Nominal = 0.002, Value = 0.0015, Unit = "AU"
            });
            var store = new QualityDataStore
            {
                DeviceType = DeviceType.Module, SerialNumber = "SN123456", Date = date, Configuration = "4711_A",
                Operator = "op", ComponentsList = { new TestComponent { Identifier = "MB", Name = "Board", SerialNumber = "SN123456" } },
                CommentsList = { new TestComment { Comment = "first run" } },
                TestDataList = { testData }
            };
            // Material number, serial number and date are the values LoadQualityDataStore is given
            // below to find this store again.
            store.MaterialNumber = "4711";
            var service = new QualityDataFileService(_directory) { PdfReportGenerator = CreatePdfReportGenerator() };

            service.SaveQualityDataStore(store);
            // The stand-in converter copies the filled HTML protocol to the PDF file name.
            string protocol = File.ReadAllText(service.GetPathToProtocolFile(store));
            // The Replace turns a spanning cell into a plain one, so the check holds whichever
            // cell form the template uses for the configuration.
            Assert.Contains("<td>4711_A</td>", protocol.Replace("<td colspan=\"2\">", "<td>"));
            Assert.Contains("<td>Board</td>", protocol);
            Assert.Contains("<div class=\"StatusPassed\">Ok</div>", protocol);
            // Any "{{" left over would be an unfilled template placeholder.
            Assert.DoesNotContain("{{", protocol);
            var loaded = service.LoadQualityDataStore(DeviceType.Module, "4711", "SN123456", date);

            Assert.NotNull(loaded);
            Assert.Equal("4711_A", loaded.Configuration);
            Assert.Equal("op", loaded.Operator);
            Assert.Equal("SN123456", loaded.SerialNumber);
            Assert.Equal("first run", Assert.Single(loaded.CommentsList).Comment);
            var result = Assert.IsType<DoubleTestResultIni>(loaded.GetTestResult("qv5_0", "Qv5_std"));
            Assert.Equal(0.0015, result.Value);
            Assert.Equal(ComparisonOperator.LessOrEqual, result.ComparisonOperator);
            Assert.Equal(TestStatus.Passed, result.Status);
        }

        /// <summary>
        /// The protocol templates that ship with EvraFen, and a stand-in for the external wkhtmltopdf program.
        /// </summary>
        private PdfReportGenerator CreatePdfReportGenerator()
        {
            // The script loops over its arguments, so html ends up with the second-to-last one and
            // pdf with the last; for "a.html b.pdf" it copies a.html to b.pdf.
            string converterDirectory = Path.Combine(_directory, "wkhtmltopdf");
            Directory.CreateDirectory(converterDirectory);
            string converter = Path.Combine(converterDirectory, "wkhtmltopdf.exe");
            File.WriteAllText(converter, "#!/bin/sh\nfor argument; do html=$pdf; pdf=$argument; done\ncp \"$html\" \"$pdf\"\n");
            // File.SetUnixFileMode is not supported on Windows, so this helper needs a Unix-like
            // host.
            File.SetUnixFileMode(converter, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return new PdfReportGenerator { WkHtmlToPdfDirectory = converterDirectory, TempDirectory = Path.Combine(_directory, "temp"), GraphvizDirectory = null };
        }

        [Fact]
        public void ProtocolWithoutConfigurationIsSkippedWhenTheFolderIsRead()
        {
            // The files go under Moduls, then the material number, then the serial number, which
            // is the folder LoadQualityDataStores reads for "4711" and "SN1".
            string folder = Path.Combine(_directory, "Moduls", "4711", "SN1");
            Directory.CreateDirectory(folder);
            // Both files share the QVID and the date and time sections, which give the expected
            // date 2024-05-17 13:45:12. Only the valid file also has header_10 (the configuration)
            // and a component.
            const string header = "[QVID]\nvalue = 4711_A/SN1\n[header_1]\nvalue = 2024-05-17\n[header_2]\nvalue = 13:45:12\n";
            File.WriteAllText(Path.Combine(folder, "DB_valid.ini"), header + "[header_10]\nvalue = 4711_A\n[component_1]\nvalue = SN1\n");
            File.WriteAllText(Path.Combine(folder, "DB_broken.ini"), header);

            var stores = new QualityDataFileService(_directory).LoadQualityDataStores(DeviceType.Module, "4711", "SN1");

            var store = Assert.Single(stores);
            Assert.Equal("4711", store.MaterialNumber);
            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 12), store.Date);
            // Loaded directly, the broken file throws, while the folder read above skips it and
            // returns the single valid store.
            Assert.Throws<QualityDataException>(() => QualityDataStoreIniFile.Load(Path.Combine(folder, "DB_broken.ini")));
        }

        [Fact]
        public async Task PackageLabelIsRenderedAndSentToThePrinter()
        {
            // Port 0 lets the OS pick a free port; the service reads it back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // CopyTo reads until the client closes, so this task finishes only after the print
                // service has sent everything and closed its connection.
                Task<byte[]> received = Task.Run(() =>
                {
                    using var client = listener.AcceptTcpClient();
                    using var buffer = new MemoryStream();
                    client.GetStream().CopyTo(buffer);
                    return buffer.ToArray();
                });
                var label = new ZplLabelProduct300Dpi102X51("123456-1234-123", "Spectrometer", "654321");
                var service = new ZplEthernetLabelPrintService(IPAddress.Loopback.ToString()) { Port = ((IPEndPoint)listener.LocalEndpoint).Port };

                service.PrintLabel(label);

                string zpl = Encoding.GetEncoding(1252).GetString(await received);
                Assert.StartsWith("^XA", zpl);
                Assert.Contains("^FD123456-1234-123^FS", zpl);
                // This value is the product number with its hyphens removed: "123456-1234-123"
                // becomes "1234561234123".
                Assert.Contains("^FD1234561234123^FS", zpl);
                Assert.Contains("^FDS/N: 654321^FS", zpl);
                Assert.DoesNotContain("{{", zpl);
                // TrimEnd lets the label end with a line break after ^XZ.
                Assert.EndsWith("^XZ", zpl.TrimEnd());
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void ExcelSheetIsReadThroughTheHeaderMapping()
        {
            string path = Path.Combine(_directory, "devices.xlsx");
            // Row 1 holds a title, row 2 the headers and rows 3 and 4 the data. Expecting exactly
            // two rows shows the title line is read as neither header nor data.
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Devices");
                sheet.Cells[1, 1].Value = "Device list";
                sheet.Cells[2, 1].Value = "Serial";
                sheet.Cells[2, 2].Value = "Material";
                sheet.Cells[3, 1].Value = "SN1";
                sheet.Cells[3, 2].Value = "4711";
                sheet.Cells[4, 1].Value = "SN2";
                sheet.Cells[4, 2].Value = "4712";
                package.SaveAs(new FileInfo(path));
            }
            var file = new ExcelFile(path, "Devices");
            // Each mapping ties a header cell's text to the DeviceRow property that receives that
            // column's values.
            file.AddPropertyMapping("Serial", nameof(DeviceRow.SerialNumber));
            file.AddPropertyMapping("Material", nameof(DeviceRow.MaterialNumber));

            List<DeviceRow> rows = file.LoadFromFile<DeviceRow>();

            Assert.Equal(2, rows.Count);
            Assert.Equal("SN2", rows[1].SerialNumber);
            Assert.Equal("4712", rows[1].MaterialNumber);
        }

        [Fact]
        public void RangeResultIsJudgedOnTheRoundedValue()
        {
            // The warning band is 0.9 to 1.1 and the error limits are 0.5 to 1.5. Unrounded, 1.52
            // lies past the error maximum, but DecimalPlaces 1 makes it 1.5.
            var result = new DoubleTestResult("r", "r")
            {
                ComparisonOperator = ComparisonOperator.Range, DecimalPlaces = 1, Nominal = 1,
                NominalWarningMin = 0.9, NominalWarningMax = 1.1, NominalErrorMin = 0.5, NominalErrorMax = 1.5, Value = 1.52
            };

            // 1.52 rounds onto the error limit 1.5, which only warns.
            Assert.Equal(TestStatus.Warning, result.Status);
        }

        [Fact]
        public void ExecuteProcessStopsAChildThatRunsPastTheTimeout()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();

            // The child asks to sleep 20 seconds, so returning within 10 seconds shows
            // ExecuteProcess gave up waiting at the timeout; "sleep" must be on the host's path.
            EvraFen.Utilities.ProcessUtility.ExecuteProcess("sleep", "20", 200);

            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), $"returned after {watch.Elapsed}");
        }

        /// <summary>
        /// The target row type for LoadFromFile; its property names are the ones the header
        /// mappings point to.
        /// </summary>
        public class DeviceRow
        {
            public string SerialNumber { get; set; }

            public string MaterialNumber { get; set; }
        }
    }
}
