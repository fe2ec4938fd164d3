/*
 * Starts the program either as a one-shot command-line tool that works on spectrometer devices and
 * configuration files and then exits, or as the WPF user interface. Main prepares the framework
 * and calls HandleCommandLineArguments, which registers every command on a CommandLineManager and
 * then parses and executes them. Each handler records in the shared static flag
 * _returnAfterCommandLineExecution whether the process should end: true for one-shot tasks, false
 * for the service-mode and configuration-path switches. Main reads that flag afterwards. When it
 * is true, Main prints "Succeeded" and returns 0. When it is false, Main shows the splash screen,
 * sets up Babel and the chart license, and runs the app. Any exception thrown on that path is
 * turned into an OmcCmdlineErrors value, which Main returns as the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using Abt.Controls.SciChart.Visuals;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Common;
using CALREFEN.Common.CommandLine;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Licensing;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.Base;
using CALREFEN.UI.Base.MVVM;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Members
        /// <summary>
        /// Created in HandleCommandLineArguments and kept so that HelpCommandHandler can print the
        /// help text of the commands registered on it. It is null until that method has run.
        /// </summary>
        private static CommandLineManager _commandLineManager;
        /// <summary>
        /// Shared between the handlers and Main. It defaults to false, so the GUI starts unless a
        /// handler sets it. One-shot handlers set it to true, and the "x" and "f" handlers set it
        /// back to false. HandleCommandLineArguments also reads it to decide whether the remaining
        /// raw arguments must be validated.
        /// </summary>
        private static bool _returnAfterCommandLineExecution;
        /// <summary>
        /// Backing field for ServiceMode. Write it only through the property, so that
        /// ComposableBase stays in step.
        /// </summary>
        private static bool _serviceMode;
        #endregion

        #region Properties
        /// <summary>
        /// The setter copies the value into ComposableBase.ServiceMode before storing it, so both
        /// flags stay in step. UpdateDeviceCommandHandler reads it to choose whether the update is
        /// verified.
        /// </summary>
        public static bool ServiceMode
        {
            get => _serviceMode;
            set
            {
                ComposableBase.ServiceMode = value;
                _serviceMode = value;
            }
        }

        /// <summary>
        /// Set by OnApplicationStartup only when the startup arguments contain a name ending in
        /// .oscx or .xml. Otherwise it stays null.
        /// </summary>
        public string InitialFileToLoad { get; private set; }
        /// <summary>
        /// Filled by GetConfigurationPathCommandHandler from the "f" command's parameter, with
        /// surrounding double and single quotes removed.
        /// </summary>
        public static string InitialConfigurationPathToLoad { get; private set; }
        #endregion

        #region Startup and Configuration
        /// <summary>
        /// WPF requires the entry thread to be a single-threaded apartment, and this attribute
        /// supplies that.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Assigned first, ahead of the App instance and the Framework.Initialize call below.
            Framework.AssemblyBaseList = new[] { "CALREFEN.Driver.Spectrometer.Centaurus.Usb.Legacy.dll" };
            // The App object is created before any command handling. InitializeComponent and Run
            // are reached only if no one-shot command ends the process first.
            App app = new App();

            // Logged before the user config check, so every start is recorded, including starts
            // that stop at that check.
            Logger.Information($"OMC started {CalrefenDateTime.Now}");

            // Exits with code 1 before the try block. A failure here therefore skips the console
            // attach and the error-code mapping below.
            if (!ApplicationHelper.CheckUserConfig())
                return 1;
            try
            {
                // All console output that follows depends on this call: help text, "Succeeded" and
                // error messages.
                ProcessUtility.AttachProcessToConsole();
                
                Framework.Initialize();

                // Exceptions from this call, including those thrown inside command handlers, go to
                // the catch below and become the exit code.
                HandleCommandLineArguments();

                // True only when a one-shot handler ran and nothing threw, so the GUI is skipped.
                if (_returnAfterCommandLineExecution)
                {
                    // The caller's console colors are saved here and restored after the green
                    // message, so the console they came from keeps its colors.
                    ConsoleColor consForeGroundColor = System.Console.ForegroundColor;
                    ConsoleColor consBackGroundColor = System.Console.BackgroundColor;

                    System.Console.ForegroundColor = ConsoleColor.Green;
                    System.Console.BackgroundColor = ConsoleColor.Black;

                    System.Console.WriteLine("Succeeded");

                    System.Console.ForegroundColor = consForeGroundColor;
                    System.Console.BackgroundColor = consBackGroundColor;

                    // Exit code 0 tells a calling script that the command succeeded without the UI
                    // ever being shown.
                    return 0;
                }
            }
            catch (Exception excp)
            {
                // The order of the tests matters. An OmcCmdlineException is checked first and
                // keeps its own code; for example, NoUsableDevice from a handler stays
                // NoUsableDevice. A plain FileNotFoundException becomes FileNotFound. Anything
                // else not listed, such as a ComposableException from SetProfile, becomes Generic.
                OmcCmdlineErrors cmdlineError = (excp is OmcCmdlineException exc)
                    ? exc.ErrorCode
                    : excp is FileNotFoundException ? OmcCmdlineErrors.FileNotFound
                    : excp is NotSupportedException ? OmcCmdlineErrors.NotSupported
                    : excp is NoDeviceForProfileException ? OmcCmdlineErrors.NoDeviceForProfile
                    : OmcCmdlineErrors.Generic;

                // Same save-and-restore of console colors as on the success path, with yellow text
                // for the error.
                ConsoleColor consForeGroundColor = System.Console.ForegroundColor;
                ConsoleColor consBackGroundColor = System.Console.BackgroundColor;

                System.Console.ForegroundColor = ConsoleColor.Yellow;
                System.Console.BackgroundColor = ConsoleColor.Black;
                // The message goes to standard output and, through the null-conditional call, to
                // standard error too. Scripts that capture either stream will see it.
                System.Console.WriteLine(excp.Message);
                System.Console.Error?.WriteLine(excp.Message);

                System.Console.ForegroundColor = consForeGroundColor;
                System.Console.BackgroundColor = consBackGroundColor;

                Logger.Error(excp);
                // The enum value becomes the process exit code, which lets callers tell failure
                // kinds apart.
                return (int)cmdlineError;
            }

            // Contains on the raw argument array needs an exact, case-sensitive element "-smc".
            // For example, "-SMC" picks the OMC image, even though IsSmcOmcSwitch accepts that
            // spelling. A null args array also falls back to the OMC image.
            System.Windows.SplashScreen splash = new System.Windows.SplashScreen(((args?.Contains("-smc") ?? false) ? "images/splashscreensmc.png" : "images/splashscreenomc.png"));
            // Passing true makes the WPF splash screen close itself automatically once the
            // application has loaded.
            splash.Show(true);

            // The log delegates are wired before LoadBabelFiles, so errors and information raised
            // while loading are sent to the Logger under the "Babel" source.
            Babel.Babel.LogErrorDelegate1 = (msg) => Logger.Error("Babel", msg);
            Babel.Babel.LogErrorDelegate2 = (ex) => Logger.Error("Babel", ex);
            Babel.Babel.LogInformationDelegate = (msg) => Logger.Information("Babel", msg);

            // Only the setting value "true", in any letter case, enables tracing. Any other value
            // leaves it off.
            Babel.Babel.TraceMissingBabelKeys = "true".Equals(ApplicationSettings.GetAppSetting(ApplicationSettings.AppConfigSettingKeys.TraceMissingBabelKeys, true), StringComparison.OrdinalIgnoreCase);
            // Missing-key traces are placed under the user application-data folder, in a
            // CALREFEN\Babel subfolder.
            Babel.Babel.MissingBabelKeysBasePath = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "CALREFEN", "Babel");
            Babel.Babel.LoadBabelFiles();
            Babel.Babel.MoveToFront("galmedor");

            // Registered before InitializeComponent, so the license is in place before any chart
            // in the XAML is built.
            SciChartUtils.RegisterLicense();

            app.InitializeComponent();

            // Run blocks until the application shuts down. Main then returns 0 whatever the UI
            // did.
            app.Run();
            return 0;
        }

        /// <summary>
        /// Handles command line parameter.
        /// In case of only specifying a configuration, the 
        /// corresponding configuration will be loaded.
        /// In case of command line commands for other tasks OMC/SMC will not be executed
        /// </summary>
        /// <exception cref="OmcCmdlineException"></exception>
        public static void HandleCommandLineArguments()
        {
            // Commands are registered next. Each AddCommand call gives a short name, a long name,
            // help text, a usage string, the minimum and maximum parameter counts, and the
            // handler.
            _commandLineManager = new CommandLineManager(CommandMode.All);

            // ReSharper disable InconsistentNaming
            _commandLineManager.AddCommand("e", "extend",
                                           "Loads the specified configuration and extends this configuration with the data from the file.\r\n" +
                                           $"Supported entries: {Constants.DeviceNames} | {FileContentTypes.FactoryConfiguration} | {FileContentTypes.DirectedStraylight} | {FileContentTypes.MaxRefCert} | {FileContentTypes.MinRefCert} | {FileContentTypes.Rfb} | {FileContentTypes.SpectralSensitivity}.\r\n"+
                                           "The device must be available and will be initialized.\r\n" +
                                           "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"Profile\" " + Constants.DeviceNames +  " \"file with the device configuration.oscx\" \"file with the compensation data\"",
                                           3,
                                           4,
                                           ExtendDeviceCommandHandler);

            // Takes 3 or 4 parameters. The optional fourth one reaches SaveToDeviceCommandHandler
            // as subOscxFile.
            _commandLineManager.AddCommand("s", "saveToDevice",
                                           "Saves the specified data to the device hardware.\r\n" +
                                           $"Supported entries: {Constants.DeviceNames} | {FileContentTypes.FactoryConfiguration} | {FileContentTypes.DirectedStraylight} | {FileContentTypes.SpectralSensitivity}.\r\n"+
                                           "The device must be available and will be initialized.\r\n" +
                                           "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"Profile\" " + Constants.DeviceNames +  " \"file with the device configuration.oscx\" \"file with the data to save\"",
                                           3,
                                           4,
                                           SaveToDeviceCommandHandler);

            // The optional fourth parameter is the module serial number, which is passed to
            // DeleteDataOnDevice as dataId.
            _commandLineManager.AddCommand("d", "deleteOnDevice",
                                           "Deletes the specified data on the device hardware.\r\n" +
                                           $"Supported entries: {Constants.DeviceNames} | {FileContentTypes.FactoryConfiguration} | {FileContentTypes.DirectedStraylight} | {FileContentTypes.SpectralSensitivity}.\r\n"+
                                           "The device must be available and will be initialized.\r\n" +
                                           "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"Profile\" " + Constants.DeviceNames +  " \"file with the device configuration.oscx\" [serial number of module]",
                                           3,
                                           4,
                                           DeleteOnDeviceCommandHandler);
                                           

            // Needs exactly three parameters: profile, oscx file and output file. It lists no
            // content type, unlike the neighbouring device commands.
            _commandLineManager.AddCommand("i", "DeviceInfo",
                "Get the available firmware and version information of the device hardware.\r\n"+
                "The device must be available and will be initialized.\r\n" +
                "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                "File names must be enclosed in \"\"",
                                           "\"Profile\" \"file with the device configuration.oscx\" \"file to store the information.txt\"",
                                           3,
                                           3,
                                           DeviceInfoCommandHandler);

            // Needs one more parameter than "s", because index [3] is the output file and the
            // optional [4] is the module serial number.
            _commandLineManager.AddCommand("l", "loadFromDevice",
                                           "Loads the specified data from the initialized device and stores it as file.\r\n" +
                                           $"Supported entries: {Constants.DeviceNames} | {FileContentTypes.FactoryConfiguration} | {FileContentTypes.DirectedStraylight} | {FileContentTypes.SpectralSensitivity}.\r\n"+
                                           "The device must be available and will be initialized.\r\n" +
                                           "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"Profile\" " + Constants.DeviceNames +  " \"file with the device configuration.oscx\" \"file to store the loaded data\" [serial number of module]",
                                           4,
                                           5,
                                           LoadFromDeviceCommandHandler);

            // All four parameters are required: connection type, connection string, data set path
            // and serial number filter.
            _commandLineManager.AddCommand("u", "updateDevice",
                                           "Updates a device with the specified CenProd data set.\r\n" +
                                           "Supported entries for type: Tcp | Usb",
                                           "\"Connection type\" \"connection string\" \"<path to CenProd data set>\" \"<device serial number>\"",
                                           4,
                                           4,
                                           UpdateDeviceCommandHandler);

            // Parameter [0] is the profile and [1] the oscx file, matching the order
            // ActivateProfileCommandHandler reads.
            _commandLineManager.AddCommand("a", "activateProfile",
                                           "Activates the specified profile for a profiled device.\r\n" +
                                           "An empty profile stands for default or unknown profile. Profiles must be enclosed in \"\" (even empty profiles)\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"Profile\" \"file with the device configuration.oscx\"",
                                           2,
                                           2,
                                           ActivateProfileCommandHandler);

            _commandLineManager.AddCommand("c", "createFWX",
                                           "Creates a fwx file from a CenProd data set. The path to the data set must be writable.\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"<path to CenProd data set>\"",
                                           1,
                                           1,
                                           CreateFwxCommandHandler);

            _commandLineManager.AddCommand("p", "pathOfLastCfg",
                                           "Writes path of last configuration used in SMC/OMC into text file. The text file will be overwritten.\r\n" +
                                           "File names must be enclosed in \"\"",
                                           "\"<path to text file>\"",
                                           1,
                                           1,
                                           GetPathOfLastConfigCommandHandler);

            // Takes no parameters. Its handler leaves the flag false, so the GUI still starts
            // afterwards, in service mode.
            _commandLineManager.AddCommand("x", "serviceMode", "start in service mode", "", 0, 0,
                                           StartInServiceModeCommandHandler);

            // Also continues into the GUI. The single parameter becomes
            // InitialConfigurationPathToLoad.
            _commandLineManager.AddCommand("f", "configurationPath", "start the specified configuration.", "", 1, 1, GetConfigurationPathCommandHandler);

            _commandLineManager.AddCommand("z", "convertToSimulation", "Loads the specified configuration converts it simulation and saves it to specified location.", "\"file with the configuration\" \"file for the simulation configuration\"", 2, 2, ConvertToSimulationCommandHandler);

            // Exactly one parameter. The oscx file must describe exactly one device, or the
            // handler throws.
            _commandLineManager.AddCommand("pf", "prepareFactory", "Prepares specified configuration for \"saveToDevice\" command.\r\n" +
                    "The device must be available and will be initialized.\r\n" +
                    "File names must be enclosed in \"\"",
                    $"\"file with the device configuration.oscx\"", 1, 1, PrepareFactoryCommandHandler);

            // The usage string shows 80 as the optional fourth parameter, which is the default hex
            // address the handler uses when it is left out.
            _commandLineManager.AddCommand("pr", "updateProductRevision",
                                           "Updates a device with the specified product revision for the component with the specified hex address.\r\n" +
                                           "Supported entries for type: Tcp | Usb",
                                           "\"Connection type\" \"connection string\" \"product revision\" 80",
                                           3,
                                           4,
                                           UpdateProductRevisionCommandHandler);
            _commandLineManager.AddCommand("dd", "DeviceDump",
                "Get the available settings from the device hardware.\r\n" +
                "The device must be available and will be initialized.\r\n" +
                "File names must be enclosed in \"\"",
                "\"file with the device configuration.oscx\" \"file to store the dump.zip\"",
                2,
                2,
                DeviceDumpCommandHandler);

            // Registered with the shorter overload, which has no usage text and no parameter
            // counts.
            _commandLineManager.AddCommand("?", "help", "Displays this help", HelpCommandHandler);
            // ReSharper restore InconsistentNaming

            _commandLineManager.Parse();
            _commandLineManager.Execute();
            // No one-shot command ran, so the raw arguments must still form a command line the GUI
            // start accepts. Otherwise an exception is thrown.
            if (!_returnAfterCommandLineExecution)
            {
                // GetCommandLineArgs puts the executable path at index 0, so Skip(1) leaves only
                // the user arguments.
                string[] cmdLineArgs = Environment.GetCommandLineArgs();
                if (cmdLineArgs.Length > 1)
                {
                    string[] args = cmdLineArgs.Skip(1).ToArray();
                    // Any two arguments with a non-empty second one pass here. For example, "-f"
                    // "C:\cfg.oscx" returns at this point.
                    if (CheckCmdlineArgsForConfigurationPathLoad(args))
                    {
                        return;
                    }
                    // This covers zero, one or two arguments. For example, "-x" or "a.oscx" pass;
                    // "foo.txt" or three arguments fall through to the exception.
                    if (CheckCmdlineArgsForFileToLoad(args, out _))
                    {
                        return;
                    }
                    // Reaches Main's catch, so the process exits with the InvalidArgs code and no
                    // GUI.
                    throw new OmcCmdlineException("Invalid command line. Please use the command line switch -? for further information.", OmcCmdlineErrors.InvalidArgs);
                }
            }
        }

        /// <summary>
        /// Loads the configuration at parameter [0], converts it, and writes the result to
        /// parameter [1]. The source file is left untouched.
        /// </summary>
        private static void ConvertToSimulationCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            // Called again although Main has already called it.
            Framework.Initialize();

            ComposableManagerBase daMgr = new DriverApplicationManager();
            IComposable sysconfig = daMgr.LoadSystemConfigurationFromFile(command.Parameter[0], false, false);

            // An application controller takes precedence. The first Equipment is converted only
            // when no controller exists.
            ApplicationControllerBase appCtrl = sysconfig.AllComposables().OfType<ApplicationControllerBase>().FirstOrDefault();
            if (appCtrl != null)
            {
                appCtrl.ConvertToSimulation();
            }
            else
            {
                Equipment equipmentDriver = sysconfig.AllComposables().OfType<Equipment>().FirstOrDefault();
                // When neither kind of composable is present, nothing is converted, but the
                // configuration is still saved to the target path.
                equipmentDriver?.ConvertToSimulation();
            }

            daMgr.SaveSystemConfigurationToFile(command.Parameter[1], sysconfig);
        }

        /// <summary>
        /// Looks only at the count and the second argument, never the first. For example, "x" "y"
        /// gives true, while "-omc" "" or a single argument gives false.
        /// </summary>
        private static bool CheckCmdlineArgsForConfigurationPathLoad(string[] dest)
        {
            if (dest.Length < 2)
            {
                return false;
            }

            if (string.IsNullOrEmpty(dest[1]))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses only the file name found and ignores the boolean result. An invalid command line
        /// simply leaves InitialFileToLoad unset here.
        /// </summary>
        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // Check for a command line argument containing an Oscx file to load 
            CheckCmdlineArgsForFileToLoad(e.Args, out string fileToLoad);

            // fileToLoad is empty when no file argument was recognised, so an earlier value is not
            // replaced with an empty string.
            if (!String.IsNullOrEmpty(fileToLoad))
                InitialFileToLoad = fileToLoad;
        }

        /// <summary>
        /// The return value says whether the arguments form an accepted GUI command line.
        /// fileToLoad is filled only when one argument looks like an .oscx or .xml file.
        /// </summary>
        private static bool CheckCmdlineArgsForFileToLoad(string[] args, out string fileToLoad)
        {
            fileToLoad = string.Empty;

            // With no arguments the command line is valid and there is no file to load.
            if (args.Length < 1)
            {
                // No args left to load
                return true;
            }

            int fileArg;
            // With two arguments, one must be -smc or -omc, and the other is the file candidate.
            // For example, "-omc" "Cfg.OSCX" gives fileArg 1, and "Cfg.xml" "-SMC" gives fileArg
            // 0.
            if (args.Length == 2)
            {
                // Analyze which arg is the SMC/OMC setting and which is the file name                 
                if (IsSmcOmcSwitch(args[0]))
                {
                    // When both arguments are switches, args[1] is a switch rather than a file
                    // name, so the extension test below rejects it.
                    fileArg = 1;
                }
                else if (IsSmcOmcSwitch(args[1]))
                {
                    fileArg = 0;
                }
                else
                {
                    // Both invalid args
                    return false;
                }
            }
            else if (args.Length == 1)
            {
                // A lone service-mode switch is accepted only in the one-argument form. Combined
                // with a file name, it does not pass the two-argument test above.
                if (IsSmcOmcSwitch(args[0]) || IsServiceModeSwitch(args[0]))
                {
                    // This app was opened via the SMC/OMC switch or with the switch serviceMode but without any file argument -> Nothing to do, 
                    // continue with the opening of the app
                    return true;
                }

                // A single argument that is not a switch is treated as the file name.
                fileArg = 0;
            }
            else
            {
                // Found more than 2 command line parameters
                return false;
            }

            // Check if the File name looks valid
            if (IsOscxXmlFile(args[fileArg]))
            {
                fileToLoad = args[fileArg];
                return true;
            }
            
            // Invalid file name
            return false;
        }

        private static bool IsSmcOmcSwitch(string arg)
        {
            // Trimmed and compared without regard to case, so " -OMC " matches as well.
            return String.Compare(arg.Trim(), "-smc", true) == 0 || String.Compare(arg.Trim(), "-omc", true) == 0;
        }
        
        private static bool IsServiceModeSwitch(string arg)
        {
            // Accepts three spellings of the service-mode switch, with the same trimming and case
            // rules as IsSmcOmcSwitch.
            return String.Compare(arg.Trim(), "-sm", true) == 0 || String.Compare(arg.Trim(), "-x", true) == 0 || String.Compare(arg.Trim(), "-serviceMode", true) == 0;
        }

        private static bool IsOscxXmlFile(string arg)
        {
            // Only the ending is checked; the file is never opened here.
            return arg.ToLower().EndsWith(".oscx") || arg.ToLower().EndsWith(".xml");
        }

        /// <summary>
        /// Sets the specified profile (nested configuration) for the specified device.
        /// If the profile string is <c>null</c> or empty nothing happens. 
        /// If the profile isn't found for the specified device an exception is thrown.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="profile"></param>
        /// <param name="oscxFile"></param>
        private static void SetProfile(ISpectrometerDevice device, string profile, string oscxFile)
        {
            if (string.IsNullOrWhiteSpace(profile))
            {
                return;
            }

            // The name must appear in the device's ActiveProfileList. The ComposableException
            // thrown otherwise is not an OmcCmdlineException, so Main maps it to the Generic code.
            if (!device.ActiveProfileList.Contains(profile))
            {
                throw new ComposableException($"Unknown profile \"{profile}\" for device {device.Name} in {oscxFile}");
            }

            device.ActiveProfile = profile;
        }
        #endregion

        #region Command Line Methods
        /// <summary>
        /// Sets the one-shot flag, so after the help text Main also prints "Succeeded" and returns
        /// 0.
        /// </summary>
        private static void HelpCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            // The printed hint asks callers to use 'Start /Wait', so the console waits for the
            // exit code.
            System.Console.WriteLine("OMC command line options (use 'Start /Wait' before command in console window):");
            System.Console.WriteLine(_commandLineManager.GetCompactHelp());
        }


        /// <summary>
        /// Loads the devices of the oscx file, imports the given data into each one, and saves the
        /// updated configuration back into the same oscx file.
        /// </summary>
        private static void ExtendDeviceCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string fileContentType = command.Parameter[1];
            string oscxFile = command.Parameter[2];
            // The compensation file is optional. Without it, a file with several devices is
            // accepted and every device gets the import.
            string compensationData = (command.Parameter.Count > 3) ? command.Parameter[3] : null;

            Framework.Initialize();

            // The out parameter receives the loaded top-level configuration, which is saved after
            // all devices have been extended.
            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false, out IComposable toplevelConfiguration);
            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }
            // Several devices are rejected only when a compensation file is given, since that one
            // file cannot serve more than one device.
            if (devices.Count > 1 && !string.IsNullOrEmpty(compensationData))
            {
                throw new OmcCmdlineException(
                    $"Too many devices available in {oscxFile}. Use a oscx file with one device.",
                    OmcCmdlineErrors.OscxFileContainsTooManyDevices);
            }

            // Compared without regard to case. For MaxRefCert, MinRefCert or Rfb, the loop below
            // neither calls Init nor DeInit on the device.
            bool supportCentaurusUniversalCertFiles = 
                string.Compare(fileContentType, FileContentTypes.MaxRefCert, true) == 0 ||
                string.Compare(fileContentType, FileContentTypes.MinRefCert, true) == 0 ||
                string.Compare(fileContentType, FileContentTypes.Rfb, true) == 0;


            foreach (ISpectrometerDevice device in devices)
            {
                SetProfile(device, command.Parameter[0], oscxFile);
                // Both flags are saved before being relaxed, so the finally block can restore them
                // even when Init or the import fails.
                bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
                bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
                try
                {
                    try
                    {
                        device.IgnoreCertificateErrors = true;
                        device.CheckProfileCompatibility = false;
                        if (!supportCentaurusUniversalCertFiles) //For Centaurus universal cert file we must not initialize the device
                        {
                            device.Init();
                        }
                    }
                    catch (Exception excp)
                    {
                        // Only failures during setup and Init are wrapped as
                        // ErrorInExtendingDevice. Errors from ImportCompensation keep their own
                        // type, and Main maps that type.
                        throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                    }
                    // GetSpectrometerDevices is passed as a method group, so the import can load
                    // further devices itself.
                    device.ImportCompensation(fileContentType, compensationData, DriverApplicationManager.GetSpectrometerDevices);
                }
                finally
                {
                    // Restored in finally, so the device flags are as before whether or not an
                    // exception is thrown.
                    device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                    device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                    if (!supportCentaurusUniversalCertFiles) //For Centaurus universal cert file we must not initialize the device
                    {
                        device.DeInit();
                    }
                }
            }

            // The store is built from the whole top-level configuration and written over the
            // original oscx file.
            ComposableConfigurationStore store = toplevelConfiguration.CreateStore();
            if (store == null)
            {
                // A missing store gets its own error code, separate from a failed save.
                throw new OmcCmdlineException($"Error creating store for '{oscxFile}'", OmcCmdlineErrors.CannotCreateConfigurationStore);
            }
            try
            {
                // Save exceptions are wrapped with their message kept and the
                // CannotSaveConfigurationToOscxFile code.
                store.Save(oscxFile);
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.CannotSaveConfigurationToOscxFile);
            }
        }

        /// <summary>
        /// Same flow as the extend command, but the data goes to device hardware and nothing is
        /// saved back to the oscx file.
        /// </summary>
        private static void SaveToDeviceCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string fileContentType = command.Parameter[1];
            string oscxFile = command.Parameter[2];
            string subOscxFile = (command.Parameter.Count > 3) ? command.Parameter[3] : null;

            Framework.Initialize();

            
            // Called without the out configuration parameter, because the configuration is not
            // written back.
            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }
            // Several devices are rejected only when a sub-oscx file is given.
            if (devices.Count > 1 && !string.IsNullOrEmpty(subOscxFile))
            {
                throw new OmcCmdlineException($"Too many devices available in {oscxFile}. Use an oscx file with one device.", OmcCmdlineErrors.OscxFileContainsTooManyDevices);
            }

            foreach (ISpectrometerDevice device in devices)
            {
                SetProfile(device, command.Parameter[0], oscxFile);
                bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
                bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
                try
                {
                    try
                    {
                        device.IgnoreCertificateErrors = true;
                        device.CheckProfileCompatibility = false;
                        device.Init();
                    }
                    catch (Exception excp)
                    {
                        // The error code is shared with the extend command, so an Init failure
                        // reports ErrorInExtendingDevice here too.
                        throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                    }
                    device.SaveDataToDevice(fileContentType, subOscxFile);
                }
                finally
                {
                    device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                    device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                    device.DeInit();
                }
            }
        }

        /// <summary>
        /// Needs an oscx file with exactly one device. Unlike the other device commands, it applies
        /// no profile.
        /// </summary>
        private static void PrepareFactoryCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            Framework.Initialize();
            string oscxFile = command.Parameter[0];
            
            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}",
                    OmcCmdlineErrors.NoUsableDevice);
            }

            if (devices.Count > 1)
            {
                throw new OmcCmdlineException(
                    $"Too many devices available in {oscxFile}. Use an oscx file with one device.",
                    OmcCmdlineErrors.OscxFileContainsTooManyDevices);
            }

            // Safe to take index 0, because the checks above guarantee exactly one device.
            ISpectrometerDevice device = devices[0];
            bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
            bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
            try
            {
                try
                {
                    device.IgnoreCertificateErrors = true;
                    device.CheckProfileCompatibility = false;
                    device.Init();
                }
                catch (Exception excp)
                {
                    throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                }
                // Receives the same oscx file the device was loaded from.
                device.PrepareFactoryDevice(oscxFile);
            }
            finally
            {
                device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                // DeInit runs even when PrepareFactoryDevice throws, after the flags are restored.
                device.DeInit();
            }
        }

        /// <summary>
        /// Reads data from exactly one device into binaryFile. The optional parameter [4] is passed
        /// on as subOscxFile.
        /// </summary>
        private static void LoadFromDeviceCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string fileContentType = command.Parameter[1];
            string oscxFile = command.Parameter[2];
            string binaryFile = command.Parameter[3];
            string subOscxFile = (command.Parameter.Count > 4) ? command.Parameter[4] : null;

            Framework.Initialize();

            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }
            if (devices.Count > 1)
            {
                throw new OmcCmdlineException($"Too many devices available in {oscxFile}. Use a oscx file with one device.", OmcCmdlineErrors.OscxFileContainsTooManyDevices);
            }

            // The count check above leaves one device, so this loop runs exactly once.
            foreach (ISpectrometerDevice device in devices)
            {
                SetProfile(device, command.Parameter[0], oscxFile);
                bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
                bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
                try
                {
                    try
                    {
                        device.IgnoreCertificateErrors = true;
                        device.CheckProfileCompatibility = false;
                        device.Init();
                    }
                    catch (Exception excp)
                    {
                        throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                    }

                    device.LoadDataFromDevice(fileContentType, binaryFile, subOscxFile);
                }
                finally
                {
                    device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                    device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                    device.DeInit();
                }
            }
        }

        /// <summary>
        /// Unlike the load command, several devices are allowed, and each receives the same content
        /// type and optional dataId.
        /// </summary>
        private static void DeleteOnDeviceCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string fileContentType = command.Parameter[1];
            string oscxFile = command.Parameter[2];
            string dataId = (command.Parameter.Count > 3) ? command.Parameter[3] : null;

            Framework.Initialize();

            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }

            foreach (ISpectrometerDevice device in devices)
            {
                SetProfile(device, command.Parameter[0], oscxFile);
                bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
                bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
                try
                {
                    try
                    {
                        device.IgnoreCertificateErrors = true;
                        device.CheckProfileCompatibility = false;
                        device.Init();
                    }
                    catch (Exception excp)
                    {
                        throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                    }

                    device.DeleteDataOnDevice(fileContentType, dataId);
                }
                finally
                {
                    device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                    device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                    device.DeInit();
                }
            }
        }

        /// <summary>
        /// Parameter [1] is the oscx file and [2] the output file. There is no content-type
        /// parameter, so the indexes differ from the other device commands.
        /// </summary>
        private static void DeviceInfoCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string oscxFile = command.Parameter[1];
            string fileName = command.Parameter[2];

            Framework.Initialize();

            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }

            foreach (ISpectrometerDevice device in devices)
            {
                SetProfile(device, command.Parameter[0], oscxFile);
                bool oldIgnoreCertificateErrors = device.IgnoreCertificateErrors;
                bool oldCheckProfileCompatibility = device.CheckProfileCompatibility;
                try
                {
                    try
                    {
                        device.IgnoreCertificateErrors = true;
                        device.CheckProfileCompatibility = false;
                        device.Init();
                    }
                    catch (Exception excp)
                    {
                        throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.ErrorInExtendingDevice);
                    }

                    // Every device in the oscx file is given the same output file name.
                    device.GetDeviceInfo(fileName);
                }
                finally
                {
                    device.IgnoreCertificateErrors = oldIgnoreCertificateErrors;
                    device.CheckProfileCompatibility = oldCheckProfileCompatibility;
                    device.DeInit();
                }
            }
        }

        /// <summary>
        /// Collects dump files from every device into a temporary folder and zips them into the
        /// target file. It applies no profile and calls neither Init nor DeInit.
        /// </summary>
        private static void DeviceDumpCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string oscxFile = command.Parameter[0];
            string dumpFile = command.Parameter[1];

            Framework.Initialize();
            
            var devices = DriverApplicationManager.GetSpectrometerDevices(oscxFile, false);

            if (devices.Count == 0)
            {
                throw new OmcCmdlineException($"No usable device available in {oscxFile}", OmcCmdlineErrors.NoUsableDevice);
            }

            // The temporary folder is created with a "Calrefen." prefix and is removed in finally.
            var tempDirectory = FileSystemUtility.CreateTempDirectory("Calrefen.");
            string driverSoftwareVersion = null;
            try
            {
                var files = new List<string>();
                // One timestamp is taken before the loop, so every device's dump gets the same
                // time.
                var time = DateTime.Now;
                foreach (ISpectrometerDevice device in devices)
                {
                    // Each device adds its file paths to the shared list. The out version is
                    // overwritten on each pass.
                    device.GetDeviceDump(tempDirectory, time, files, out driverSoftwareVersion);
                }

                // A single zip holds the files of every device.
                ZipUtility.CreateZipFileFromFileList(dumpFile, files);
            }
            finally
            {
                // Cleanup errors are swallowed, so a failed deletion cannot hide the zip result or
                // an exception already being thrown.
                try { FileSystemUtility.DeleteCompleteDirectory(tempDirectory, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Updates device components from a data set. The connection type and serial number filter
        /// come straight from the parameters, and no oscx file is used.
        /// </summary>
        private static void UpdateDeviceCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string connectionType = command.Parameter[0];
            string connectionString = command.Parameter[1];
            string cenProdSetPath = command.Parameter[2];
            string serialNumberFilter = command.Parameter[3];

            DeviceConnectionType conType;
            // Compared without regard to case. For example, "usb" and "TCP" are accepted; anything
            // else throws InvalidArgs before the try block.
            if (0 == String.Compare(connectionType, "Usb", StringComparison.OrdinalIgnoreCase))
            {
                conType = DeviceConnectionType.Usb;
            }
            else if (0 == String.Compare(connectionType, "Tcp", StringComparison.OrdinalIgnoreCase))
            {
                conType = DeviceConnectionType.Tcp;
            }
            else
            {
                throw new OmcCmdlineException($"Not supported connection type '{connectionType}'", OmcCmdlineErrors.InvalidArgs);
            }

            try
            {
                CALREFEN.Driver.Spectrometer.Centaurus.UpdateService.CenUpdateService updateService = new CALREFEN.Driver.Spectrometer.Centaurus.UpdateService.CenUpdateService();
                // Verification is skipped only in service mode. Within this code, ServiceMode is
                // set only by StartInServiceModeCommandHandler.
                bool verifyServiceMode = !ServiceMode;
                updateService.UpdateComponents(
                    conType, connectionString, cenProdSetPath, serialNumberFilter,
                    1, 60000, 7000, Driver.Constants.FirmwareUpdateMode.EasyModeFull, verifyServiceMode);
            }
            catch (OmcCmdlineException)
            {
                // Rethrown unchanged, so an error code already set is kept. Any other exception
                // becomes Generic, with its message kept.
                throw;
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.Generic);
            }
        }

        private static void UpdateProductRevisionCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string connectionType = command.Parameter[0];
            string connectionString = command.Parameter[1];
            string productRevision = command.Parameter[2];

            DeviceConnectionType conType;
            if (0 == String.Compare(connectionType, "Usb", StringComparison.OrdinalIgnoreCase))
            {
                conType = DeviceConnectionType.Usb;
            }
            else if (0 == String.Compare(connectionType, "Tcp", StringComparison.OrdinalIgnoreCase))
            {
                conType = DeviceConnectionType.Tcp;
            }
            else
            {
                throw new OmcCmdlineException($"Not supported connection type '{connectionType}'", OmcCmdlineErrors.InvalidArgs);
            }

            // With three parameters the address defaults to 0x80.
            byte address;
            if (command.Parameter.Count < 4)
            {
                address = 0x80;
            }
            else if (!byte.TryParse(command.Parameter[3], System.Globalization.NumberStyles.HexNumber, null, out address))
            {
                throw new OmcCmdlineException($"Not supported component address '{command.Parameter[3]}'", OmcCmdlineErrors.InvalidArgs);
            }

            try
            {
                var updateService = new CALREFEN.Driver.Spectrometer.Centaurus.UpdateService.CenUpdateService();
                // Called through the type name, as a static method. It receives the parsed address
                // and the same 1, 60000 and 7000 arguments as UpdateComponents.
                CALREFEN.Driver.Spectrometer.Centaurus.UpdateService.CenUpdateService.UpdateProductRevision(
                    conType, connectionString, productRevision, 
                    1, 60000, 7000, address);
            }
            catch (OmcCmdlineException)
            {
                throw;
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.Generic);
            }
        }

        /// <summary>
        /// Builds a fwx file from the data set path. The out fwxPath is not used afterwards.
        /// </summary>
        private static void CreateFwxCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string cenProdSetPath = command.Parameter[0];

            try
            {
                CALREFEN.Driver.Spectrometer.Centaurus.UpdateService.CenUpdateService.CreateFwxFile(cenProdSetPath, out string fwxPath, true);
            }
            catch (OmcCmdlineException)
            {
                throw;
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.Generic);
            }
        }

        /// <summary>
        /// Writes the last used configuration path from the user Settings into the given text file,
        /// replacing its contents.
        /// </summary>
        private static void GetPathOfLastConfigCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;
            string txtFilePath = command.Parameter[0];

            try
            {
                string cfgPath = string.Empty;
                ConfigurationType configurationType = Settings.Default.LastConfigurationType;

                // For an Application type, the registered application whose Information equals the
                // stored path is looked up. Its file path is then rebuilt from the repository
                // path, its directory and its file name.
                if (configurationType == ConfigurationType.Application)
                {
                    DriverApplicationManager appMgr = new DriverApplicationManager();

                    ApplicationInfo appInfo = appMgr.GetRegisteredApplications().ActiveApplicationInfos.FirstOrDefault(x => x.Information == Settings.Default.LastConfigurationPath);

                    if (appInfo != null)
                    {
                        string repoPath = appMgr.CalrefenConfigRepo.Storage.AppSysConfigRepository.GetPath();
                        string cfgName = appInfo.GetSystemConfigurationFilename();
                        string cfgDir = appInfo.GetDirectoryName();

                        // For example, repository C:\Repo, directory App1 and file sys.oscx give
                        // C:\Repo\App1\sys.oscx.
                        cfgPath = Path.Combine(repoPath, cfgDir, cfgName);
                    }
                }

                else if (configurationType == ConfigurationType.File)
                {
                    // For a File type, the stored path is written as it is.
                    cfgPath = Settings.Default.LastConfigurationPath;
                }

                // When no matching application is found, or the type is neither of the two above,
                // an empty string is written, so the text file still exists.
                using (TextWriter tw = CalrefenFile.CreateText(txtFilePath))
                {
                    tw.Write(cfgPath);
                    tw.Flush();
                }
            }
            catch (OmcCmdlineException)
            {
                throw;
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.Generic);
            }
        }

        /// <summary>
        /// Leaves the one-shot flag false, so startup goes on to the GUI, and switches service mode
        /// on through the property.
        /// </summary>
        private static void StartInServiceModeCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = false;
            ServiceMode = true;
        }
        
        private static void GetConfigurationPathCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = false;
            // Trim removes every leading and trailing double quote, and the next line does the
            // same for single quotes. For example, "'C:\a.oscx'" becomes C:\a.oscx.
            string tmp = command.Parameter[0]?.Trim('\"');
            InitialConfigurationPathToLoad = tmp?.Trim('\'');
        }

        /// <summary>
        /// Parameter [0] is the profile and [1] the oscx file. The profile is applied to every
        /// spectrometer device in the loaded equipment.
        /// </summary>
        private static void ActivateProfileCommandHandler(CommandLineCommand command)
        {
            _returnAfterCommandLineExecution = true;

            try
            {
                int paramIndex = 1;
                string oscxFile = command.Parameter[paramIndex];
                Framework.Initialize();
                DriverApplicationManager appManager = new DriverApplicationManager();
                // Loaded through this manager instance, because UpdateSystemConfiguration is
                // called on the same instance after the profiles are set.
                var devices = appManager.LoadEquipment(oscxFile, false).Devices.OfType<ISpectrometerDevice>().ToList();
                if (devices.Count == 0)
                {
                    throw new OmcCmdlineException("No usable device available in " + oscxFile, OmcCmdlineErrors.NoUsableDevice);
                }
                foreach (ISpectrometerDevice device in devices)
                {
                    // An empty profile changes nothing. An unknown one throws a
                    // ComposableException, which the catch below turns into Generic.
                    SetProfile(device, command.Parameter[0], oscxFile);
                }
                appManager.UpdateSystemConfiguration();
            }
            catch (OmcCmdlineException)
            {
                throw;
            }
            catch (Exception excp)
            {
                throw new OmcCmdlineException(excp.Message, OmcCmdlineErrors.Generic);
            }
        }

        // ReSharper restore InconsistentNaming
        #endregion
    }
}
