/*
 * Runs a fixed, scripted sequence of UILink dialogs: a message, IP address input, folder, list and
 * file pickers, a digit-only input, test specification data views, a progress loop, retry and
 * yes/no loops, and a checklist message with an image. Status messages are followed by
 * Thread.Sleep so the user can read them. Between most steps the task polls IsForceCancelRequest
 * and returns AbortAndSummaryPage when it is set; otherwise it ends with Continue. The properties
 * marked with TestSpecParam are read by TryGetProtocolInitialTestData after it calls
 * InitializeParameters for the block's spec name, and it builds protocol results that have
 * nominals but no values yet; ExecuteOperations builds one such result set for SpecName and shows
 * it three times.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.Sandbox
{
    /// <summary>
    /// TcTask example code for UILink functions.
    /// </summary>
    /// <seealso cref="Tool.TestCenter.Workflow.Tasks.TcTaskRegistrar" />
    [TaskName("TC-QV.11")]
    public class TcTaskUiLinkExample : TcTaskRegistrar
    {
        #region Constants

        /// <summary>
        /// Used for parameter initialization, as the spec name in the test block passed to
        /// TryGetProtocolInitialTestData, and to fetch the parameter listing.
        /// </summary>
        private const string SpecName = "Corona extreme - Sapphire flange (2)";

        #endregion

        #region Fields

        /// <summary>
        /// Set to 0 at the start of each ExecuteOperations run and increased once per failed retry;
        /// ExecuteWorkerOkRetry reads it to decide when to succeed.
        /// </summary>
        private int OkRetryCounter;
        private int YesNoCounter;

        /// <summary>
        /// Becomes the Name of the TestData built for the protocol.
        /// </summary>
        private const string TestDescription = "Photometric Accuracy";
        private const string TestProtocolIdentifierPrefix = "qv8";

        #endregion

        #region Initialization

        /// <summary>
        /// Initialization succeeds or fails with whatever InitializeParameters returns for
        /// SpecName.
        /// </summary>
        protected override bool InitializeProperties()
        {
            return InitializeParameters(SpecName);
        }

        #endregion

        #region Construction

        public TcTaskUiLinkExample()
        {
        }

        #endregion

        #region Methods

        public override TcTaskResult ExecuteOperations()
        {
            MouseControl.ResetCursor();

            ButtonResult result;
            string resultText;
            // Reset so every run begins the retry loop with the counter at zero.
            OkRetryCounter = 0;

            // get parameters from table 'param'
            var general = DataContext;
            var lambdaMin= WaveLengthMinExclude2;
            var dic = general.SpectrometerDevice;

            // First cancellation check, made before any dialog is shown.
            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            result = UILink.ShowUserMessage(
                "alles mist in dieser evtl. etwas längeren zeile ohne viele Fragezeichen", string.Empty,
                UserMessageType.RetryCancel);

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Ip address input
            var label = "Bitte geben Sie eine IP-Adresse ein:";
            var defaultIPAddress = "192.168.0.100";
            UILink.ShowStatusMessage("Device under test: " + defaultIPAddress);
            Thread.Sleep(2000);

            resultText = UILink.ShowIpAddrInputField(label, defaultIPAddress);
            // ShowIpAddrInputField returning null is reported as aborted; any other value is
            // echoed.
            UILink.ShowStatusMessage(resultText == null ? "Aborted" : "Result: " + resultText);
            Thread.Sleep(2000);

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Folder selection
            var dirTitle = "Select directory";
            // The folder dialog starts in the local configuration directory.
            var initialDir = TestCenterTestManager.Instance.GetConfigDirLocal();
            
            resultText = UILink.ShowFileSelector(dirTitle, null, true, initialDir);
            UILink.ShowStatusMessage("Selected directory: " + resultText);
            Thread.Sleep(2000);

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }


            // List/picker selection
            var myList = new List<double>();
            // Builds the picker values 100, 110.34, 120.68 and so on; the last kept value is 100 +
            // 19 * 10.34 = 296.46, because the next one (306.8) fails the test, so the list has 20
            // entries.
            for (var d = 100.0; d < 300.0; d += 10.34)
            {
                myList.Add(d);
            }

            var myValue = UILink.ShowListSelector("message in a bottle with pirates", myList);
            UILink.ShowStatusMessage($"Selected item: {myValue}");
            Thread.Sleep(2000);


            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            // list file
            // certifiicate file selection
            var title = "Bitte wählen Sie ein Zertifikat aus:";
            var filter = "Alle Dateien| *.*; *.*";
            var initialDirectory = TestCenterTestManager.Instance.GetConfigDirLocal();
            
            // Directory.Exists returns false for a missing path and for null, so the file list
            // selector is only opened for an existing folder.
            var dir1 = Directory.Exists(initialDirectory);

            if (dir1 == true)
            {
                UILink.ShowStatusMessage("Ordner gefunden");
                Thread.Sleep(2000);

                resultText = UILink.ShowFileListSelector(title, filter, initialDirectory);
                UILink.ShowStatusMessage("Selected File: " + resultText);
                Thread.Sleep(2000);
            }
            else
            {
                UILink.ShowStatusMessage("Ordner nicht gefunden");
                Thread.Sleep(2000);
            }

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }


            // Maximum certificate file open
            var label_max = "Bitte wählen Sie die Datei für das Maximumzertifikat aus (*SRS-99*.sdat)";
            // The second argument is the localized text looked up for the given resource key.
            resultText = UILink.ShowFileSelector(label_max, "OpenSpectrumFilterTC".Localize());
            UILink.ShowStatusMessage("Selected File: " + resultText);
            Thread.Sleep(2000);


            // Serial number input

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            var labelSn = "Bitte geben Sie eine Nummer ein (Min 5 Ziffern):";
            var defaultSnNumber = string.Empty;
            // The first pattern matches a single digit. The second must match the whole string and
            // needs five or more digits, so "12345" matches while "1234" and "12a45" do not.
            var regexSn = "[0-9]";
            var regexValidationSn = "^[0-9]{5,}$";
            resultText = UILink.ShowInputField(labelSn, defaultSnNumber, regexSn, regexValidationSn);
            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            UILink.ShowStatusMessage("Vorherige Eingabe: " + resultText);

            Thread.Sleep(2000);


            // Scanning
            UILink.ShowStatusMessage(
                "GenericView_Display_Status_Msg_Scanning".Localize() ?? string.Empty);
            
            Thread.Sleep(2000);

            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Switch to TestDataView
            // (3) Take specification data as soon as possible to be able to show testspec results in test protocol
            var initialTestBlockResult = TryGetProtocolInitialTestData(new TestBlockInfo("", "", "", "", "",
                0,
                "", "", "", SpecName, "", "", ""));

            // The same result set is shown three times with different button sets; only the result
            // of the third call decides the status text below.
            result = UILink.ShowTestSpecTestData(initialTestBlockResult, "Test against certified RM 1:",
                UserMessageType.UnKnown);

            Thread.Sleep(4000);

            result = UILink.ShowTestSpecTestData(initialTestBlockResult, "Test against certified RM 2:",
                UserMessageType.OkNokFixed);

            result = UILink.ShowTestSpecTestData(initialTestBlockResult, "Test against certified RM 3:",
                UserMessageType.OkRetry, new LazyLocalizationString("Ein Warninglein, ist das nicht fein")
                , ErrorDisplayType.Warning);

            // Maps the pressed button to a status text; any other result counts as unknown.
            switch (result)
            {
                case ButtonResult.ButtonOk:
                    UILink.ShowStatusMessage("ButtonOk");
                    break;
                case ButtonResult.Button2:
                    UILink.ShowStatusMessage("Button2");
                    break;
                case ButtonResult.Button3:
                    UILink.ShowStatusMessage("Button3");
                    break;
                default:
                    UILink.ShowStatusMessage("unknown button");
                    break;
            }

            Thread.Sleep(2000);

            // simple progress bar
            for (var i = 0; i < 100; i += 2)
            {
                // cancel test case (doesn't matter if here, or later)
                if (UILink.IsForceCancelRequest())
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }

                if (!UILink.ShowProgressMessage("Messung läuft, bitte warten ...", i, (i == 0)))
                {
                    UILink.ShowUserMessage("Messung abgebrochen.", string.Empty, UserMessageType.Ok);
                    Thread.Sleep(2000);
                    break;
                }

                ExecuteWorkerProgress();
            }

            // simple a UI question error message
            result = UILink.ShowUserMessage(
                "Gerät ist zu warm, bitte ausschalten und abkühlen lassen.", "Prüfung wird beendet");

            // Param Display
            var sb = new StringBuilder();
            // Lists every parameter of SpecName as key=value lines, each ending in a newline.
            var content = TestCenterTestManager.Instance.GetTestSpecDataProvider()
                .GetTestSpecParameters(SpecName);
            foreach (var key in content.Keys)
            {
                // The key comes from Keys, so the lookup finds a value.
                content.TryGetValue(key, out var value);
                sb.Append($"{key}={value}\n");
            }

            result = UILink.ShowUserMessage(
                $"List all parameters for specName={SpecName}",
                sb.ToString(), UserMessageType.Ok);

            // The worker fails while OkRetryCounter is 3 or less. Each failure shows an OkRetry
            // prompt and increases the counter, and Ok ends the loop. If the user keeps choosing
            // retry, the counter goes 0, 1, 2, 3, 4; the fifth attempt succeeds, so at most four
            // prompts appear.
            do
            {
                if (UILink.IsForceCancelRequest())
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }

                var ok = ExecuteWorkerOkRetry(out resultText);

                if (ok) break;

                result = UILink.ShowUserMessage(resultText, string.Empty, UserMessageType.OkRetry);
                ++OkRetryCounter; // test only
            } while (result != ButtonResult.ButtonOk);

            // yes noo cancel
            do
            {
                if (UILink.IsForceCancelRequest())
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }

                result = UILink.ShowUserMessage("Leuchtet die Status - LED am Gerät für die Anzeige des Betriebszustands ? ", string.Empty, UserMessageType.YesNo);

                UILink.ShowStatusMessage(result == ButtonResult.ButtonOk ? "Yes -> Continue" : "No -> Ask again");
                Thread.Sleep(2000);
            } while (result != ButtonResult.ButtonOk);

            // abort
            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

            // yes noo cancel
             
                var message1 =
                    "Voraussetzung für die Prüfung von Lampen und Messköpfen sind angewärmte Prüfspektrometer !";
                var message2 =
                    "(bitte Arbeitsplan beachten - gewöhnlich sind Spektrometer 1 Stunde vorher einzuschalten)";

                // ButtonOk counts as yes and Button2 aborts the task; any other result continues.
                result = UILink.ShowUserMessage(message1,message2, UserMessageType.YesNo);

                UILink.ShowStatusMessage(result == ButtonResult.ButtonOk ? "Yes -> Continue" : "No -> Abort");
                Thread.Sleep(2000);
                if (result == ButtonResult.Button2)
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }

            // abort
            if (UILink.IsForceCancelRequest())
            {
                // cancel test case (doesn't matter if here, or later)
                return TcTaskResult.AbortAndSummaryPage;
            }

                message1 =
                    "Prüfschritt 1 von 8:";

                message2 =
                    "ATEQ Druckprüfgerät ist an Öffnung für Druckausgleich angeschlossen";
            // The checklist image is read from a fixed absolute local path.
            string imagePath = "c:\\dev\\Tickets\\TestCenter\\Temp\\temp\\DigitalChecklist_Image1.jpg";

            // OkNokFixed results are mapped to status text as before, and the task continues
            // whatever was pressed.
            result = UILink.ShowUserMessage(message1,message2, UserMessageType.OkNokFixed, imagePath);
                switch (result)
                {
                    case ButtonResult.ButtonOk:
                        UILink.ShowStatusMessage("ButtonOk");
                        break;
                    case ButtonResult.Button2:
                        UILink.ShowStatusMessage("Button2");
                        break;
                    case ButtonResult.Button3:
                        UILink.ShowStatusMessage("Button3");
                        break;
                    default:
                        UILink.ShowStatusMessage("unknown button");
                        break;
                }

                Thread.Sleep(2000);

            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Always fills errorMessage with the current counter, and returns true only once the
        /// counter is above 3.
        /// </summary>
        private bool ExecuteWorkerOkRetry(out string errorMessage)
        {
            errorMessage = $"Kommunikationsabbruch!!! OkRetryCounter={OkRetryCounter}";

            if (OkRetryCounter > 3) //Test only
            {
                return true;
            }

            return false;
        }

        private bool ExecuteWorkerYesNo()
        {
            if (YesNoCounter > 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stands for one unit of work during the progress loop by sleeping 100 ms.
        /// </summary>
        private void ExecuteWorkerProgress()
        {
            Thread.Sleep(100);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Each attribute names a spec entry and the table it comes from; the "min" and "max"
        /// tables hold the limits for entries of the same name.
        /// </summary>
        [TestSpecParam(Name = "Unit", Table = "param")]
        public string Unit { get; set; }

        [TestSpecParam(Name = "wl_min", Table = "param", DeveloperTestValue = "17")]
        public double? WaveLengthMin { get; set; }

        [TestSpecParam(Name = "wl_max", Table = "param")]
        public double? WaveLengthMax { get; set; }

        [TestSpecParam(Name = "wl_min_e1", Table = "param")]
        public double? WaveLengthMinExclude1 { get; set; }

        [TestSpecParam(Name = "wl_max_e1", Table = "param")]
        public double? WaveLengthMaxExclude1 { get; set; }

        [TestSpecParam(Name = "wl_min_e2", Table = "param")]
        public double? WaveLengthMinExclude2 { get; set; }

        [TestSpecParam(Name = "wl_max_e2", Table = "param")]
        public double? WaveLengthMaxExclude2 { get; set; }

        [TestSpecParam(Name = "qv8_std", Table = "param")]
        public string Qv8Standard { get; set; }

        [TestSpecParam(Name = "qv8_useRef", Table = "param")]
        public string Qv8Useref { get; set; }

        [TestSpecParamRangeSet(Name = "qv8_nom")]
        public ParamDoubleRangeSet Qv8Nom { get; set; }

        [TestSpecParam(Name = "qv8_nom", Table = "min")]
        public double? Qv8NomMin { get; set; }

        [TestSpecParam(Name = "qv8_nomMaxRef", Table = "min")]
        public double? Qv8NomMaxRefMin { get; set; }

        [TestSpecParam(Name = "qv8_nomMinRef", Table = "min")]
        public double? Qv8NomMinRefMin { get; set; }

        [TestSpecParam(Name = "qv8_nom", Table = "max")]
        public double? Qv8NomMax { get; set; }

        [TestSpecParam(Name = "qv8_nomMaxRef", Table = "max")]
        public double? Qv8NomMaxRefMax { get; set; }

        [TestSpecParam(Name = "qv8_nomMinRef", Table = "max")]
        public double? Qv8NomMinRefMax { get; set; }

        /// <summary>
        /// Returns a string in the format: "|∆R| wl_min nm ... wl_max nm".
        /// </summary>
        /// <param name="encodedChar">if set to <c>true</c> [encoded character].</param>
        /// <returns></returns>
        public string GetFormattedProtocolResultParameterString(bool encodedChar)
        {
            // With encodedChar true the delta is written as the HTML character reference &#916;;
            // otherwise it is a literal character. For example, limits 380 and 780 give "|∆R| 380
            // nm ... 780 nm", and a null limit leaves an empty spot.
            if (encodedChar)
            {
                return $"|{"&#916;"}R| {WaveLengthMin} nm ... {WaveLengthMax} nm";
            }

            return $"|∆R| {WaveLengthMin} nm ... {WaveLengthMax} nm";
        }

        #endregion

        #region Protocol Content
        /// <summary>
        ///  Test Protocol Content
        ///  Takes the initial test data for the protocol from testspec.
        ///  Creates results with Nominal but without Value.
        ///  All results which can be obtained from testspec must be provided here, especially all specification items.
        /// </summary>
        /// <param name="testBlock">The test block.</param>
        /// <returns>TestData.</returns>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Parameters are reloaded for the block's own spec name, so the nominals below come
            // from testBlock.SpecName.
            InitializeParameters(testBlock.SpecName);

            var result = new TestData { Name = TestDescription, Identifier = DatabaseIdentifier };
            // Every double result below is shown with one digit after the decimal point.
            var digitsShown = 1u; // digits after decimal point
            // Both information entries use ComparisonOperator.None, so no limit is checked for
            // them.
            result.TestResultsList.Add(new StringTestResult
            {
                Identifier = "qv8_info1",
                Name = "Information string",
                ComparisonOperator = ComparisonOperator.None
            });
            result.TestResultsList.Add(new DoubleTestResult
            {
                Identifier = "qv8_info2",
                Name = "Information double",
                ComparisonOperator = ComparisonOperator.None,
                Nominal = 5.0,
                Value = null
            });

            // The three measured results all compare GreaterOreEqual, against Qv8NomMinRefMax,
            // Qv8NomMax and Qv8NomMaxRefMax in turn; Value stays null until a measurement sets it.
            result.TestResultsList.Add(new DoubleTestResult
            {
                Name = "Black cavity",
                Identifier = "qv8_act1",
                Unit = this.Unit,
                Parameter = this.GetFormattedProtocolResultParameterString(true),
                ComparisonOperator = ComparisonOperator.GreaterOreEqual,
                Nominal = this.Qv8NomMinRefMax,
                DecimalPlaces = digitsShown,
                Value = null
            });

            result.TestResultsList.Add(new DoubleTestResult
            {
                Name = "Labsphere SRS-60",
                Identifier = "qv8_act2",
                Unit = this.Unit,
                Parameter = this.GetFormattedProtocolResultParameterString(true),
                ComparisonOperator = ComparisonOperator.GreaterOreEqual,
                Nominal = this.Qv8NomMax,
                DecimalPlaces = digitsShown,
                Value = null
            });

            // The name of this result is taken from the qv8_std parameter.
            result.TestResultsList.Add(new DoubleTestResult
            {
                Name = this.Qv8Standard,
                Identifier = "qv8_act3",
                Unit = this.Unit,
                Parameter = this.GetFormattedProtocolResultParameterString(true),
                ComparisonOperator = ComparisonOperator.GreaterOreEqual,
                Nominal = this.Qv8NomMaxRefMax,
                DecimalPlaces = digitsShown,
                Value = null
            });
            return result;
        }

        #endregion
    }
}
