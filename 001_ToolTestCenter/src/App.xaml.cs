using CALREFEN.Common.Constants;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.CommandLine;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Platform.Windows;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Properties;
using TestCenter.Core.Logging;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Toolkit.Product.Theming;
using Application = System.Windows.Application;

namespace Tool.TestCenter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static class ReturnCode
        {
            public const int Ok = 0;
            public const int Error = -1;
        }

        private static readonly Assembly Assembly = Assembly.GetExecutingAssembly();

        internal static readonly ApplicationInfo ApplicationInfo = new ApplicationInfo(ApplicationName, ApplicationName, Assembly)
        {
            IncludeVersionInDirectoryOrFilename = false
        };

        public const string ApplicationName = "TestCenter";

        public const string ApplicationID = "9E2C1DBE-A5EE-4E2C-A6B5-287E24E321C3";

        /// <summary>
        /// MultiInstanceHelper is used as singleton object to control multiple TestCenter slot usage.
        /// </summary>
        public static MultiInstanceHelper MultiInstance = null;

        /// <summary>
        /// Id to try to have only one instance of TestCenter application os running at the same time.
        /// By enabling the Multi instance support and depending TestCenter UI fields the MutexName is not used
        /// </summary>
        private const string MutexID = @"Global\" + ApplicationID;

        private const string StartupInformationFormatString = "{0} ({1})";

        private const string LogName = "ZENLELIO TestCenter";

        private const string LibraryDirectoryName = "CALREFEN";

        private const string SplashScreenLocation = "Resources/TestCenterSplashScreen.png";

        private static bool _isSilentCommandLineMode;

        public static TcToCalrefenLoggingWrapper CalrefenLoggingWrapper { get; private set; }

        static TestCenterCommandLineManager _commandLineManager;

        /// <summary>
        /// We save the last slot index to check if we had a change in slot index and have to rerun the logger setup
        /// </summary>
        private static int? _lastActiveSlot = null;

        public static int Main()
        {
            //We need some additional threads to spare during long running scenarios, because some third party libraries consume them
            System.Threading.ThreadPool.GetMinThreads(out int minWorker, out int minIOC);
            System.Threading.ThreadPool.GetMaxThreads(out int maxWorker, out int maxIOC);

            // Raises the minimum worker threads to 32, but never above the pool maximum or below
            // the current minimum. For example, with min 8 and max 32767 it becomes 32.
            minWorker = Math.Max(minWorker, Math.Min(maxWorker, 32));
            ThreadPool.SetMinThreads(minWorker, minIOC);

            BetaBanner.Visibility = ApplicationInfo.IsPrerelease ? Visibility.Visible : Visibility.Collapsed;

            MultiInstance = new MultiInstanceHelper();
            // Shared memory has to open before anything else, because the slot and instance
            // counting depend on it.
            if (!MultiInstance.OpenCreate())
            {
                System.Windows.Forms.MessageBox.Show("Error initializing shared memory", ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                return ReturnCode.Error;
            }

            // The mutex serializes startup work across instances, and it is released in the
            // finally block before the UI thread starts.
            Mutex m = MultiInstanceHelper.GetMutex();

            try
            {
                // Add full control permission for everyone to the CalraLin AppData directory
                var calraLinAppDataDir = FileSystemUtility.CalraLinAppDataFolder;
                // Access rights are only set when this instance creates the folder. A folder that
                // already exists keeps its current permissions.
                if (!Directory.Exists(calraLinAppDataDir))
                {
                    try
                    {
                        var dirInfo = Directory.CreateDirectory(calraLinAppDataDir);
                        var dirSecurity = dirInfo.GetAccessControl();

                        // Everyone gets full control, inherited by files and subfolders, so
                        // instances run by other users can write to the folder too.
                        var accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                            FileSystemRights.FullControl,
                            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow);
                        dirSecurity.AddAccessRule(accessRule);
                        dirInfo.SetAccessControl(dirSecurity);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }

                // The log4net appenders AppLogger and TestLogger stand in the program's config file.
                TcLog4NetWrapper.SetConfiguration(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
                // -1 sets up the application log before any slot is known. A later call with the
                // real slot reconfigures it.
                ConfigureAppLogger(-1);
                AppDomain.CurrentDomain.UnhandledException += (s, e) => { LogError((Exception)e.ExceptionObject); };
                LogInfo($"{ApplicationName} V{ApplicationInfo.FullVersion} started.");
                LogInfo(string.Format(StartupInformationFormatString, ApplicationInfo.Information, Environment.CommandLine));

                // Initialize the operating system interface:
                CALREFEN.Framework.Initialize();

                // The wrapper is registered only after CALREFEN.Framework.Initialize, so CALREFEN log
                // output is routed through the TestCenter logger from then on.
                CalrefenLoggingWrapper = new TcToCalrefenLoggingWrapper();
                CALREFEN.Common.Logging.Logger.AddLogger(CalrefenLoggingWrapper);

                _commandLineManager = new TestCenterCommandLineManager();
                _commandLineManager.SetFieldServiceModeCommand += OnSetFieldServiceModeCommand;
                _commandLineManager.SetDeliveryModeCommand += OnSetDeliveryTestModeCommand;
                _commandLineManager.SetProductionModeCommand += OnSetProductionModeCommand;
                _commandLineManager.ImportTestSpecCommand += OnImportTestSpecCommand;
                _commandLineManager.CryptTestSpecCommand += OnCryptTestSpecCommand;
                _commandLineManager.SetSlotIndexCommand += OnSetSlotIndexCommand;

                // Parse command line
                try
                {
                    // A parse error is logged but does not stop startup. The commands that did
                    // parse still run below.
                    _commandLineManager.Parse();
                }
                catch (Exception e)
                {
                    LogError($"{ApplicationName} CommandLineManager error parse.");
                    LogError(e);
                }

                // If none of the commands is a silent testspec command, check for a started update installation
                if (!_commandLineManager.Commands.Where(x => x != null
                                                        && x.IsAvailableAndCorrect
                                                        && x.HandlerFunction != null)
                                                .Select(y => y.HandlerFunction()
                                                    .Method.Name).Any(z => z == nameof(OnImportTestSpecCommand)
                                                                        || z == nameof(OnCryptTestSpecCommand)))
                {
                    //Update installation has started ?
                    if (TestCenterTestManager.Instance.InstallUpdateStarted())
                    {
                        //Basic info: Application will be shut down but with a delay by the update process.
                        return ReturnCode.Ok;
                    }
                }

                // Execute command line
                _commandLineManager.Execute();
                // Import and crypt commands set this flag while they execute, so the process exits
                // before any UI or DLL setup happens.
                if (_isSilentCommandLineMode)
                {
                    LogInfo($"Exit {ApplicationName} from silent mode.");
                    return ReturnCode.Ok;
                }

                //To run CALREFEN.Device.Control framework etc. with pdtoolbase dll's, we need to set current working
                //directory to PdToolBase file folder, since using AppDomain, different folder are used
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                // This must come after the working directory is set and before any CALREFEN device
                // DLLs are loaded.
                DllDirectoryUtility.SetDllDirectory(Assembly, LibraryDirectoryName);

                ServiceLocator.Add(new CALREFEN.Toolkit.EventManager(), true);
            }
            finally
            {
                // Always released, even on an early return, so other instances are not kept
                // waiting.
                MultiInstanceHelper.ReleaseMutex(m);
            }

            try
            {
                //Without this adjustment splash screen it has no functionality who covers the application.
                Thread mainThread = new Thread(() =>
                {
                    //Lets show the splash screen
                    SplashScreen splash = new SplashScreen(SplashScreenLocation);
                    // Passing true closes the splash automatically once the application window has
                    // loaded.
                    splash.Show(true);
                    try
                    {
                        App app = new App();
                        app.InitializeComponent();
                        try
                        {
                            app.Run();
                        }
                        catch (Exception e)
                        {
                            LogError($"Unexpected error during application run: {e.GetWellFormatedExceptionTree()}");
                            //Nothing more to do here
                        }
                    }
                    catch (Exception e)
                    {
                        LogError($"Could not initialize application: {e.GetWellFormatedExceptionTree()}");
                        //Nothing more to do here
                    }
                });
                // WPF needs an STA thread. Using a separate thread lets the splash screen and the
                // application share that apartment.
                mainThread.SetApartmentState(ApartmentState.STA);
                mainThread.Start();
                // Blocks until the UI exits, so the workflow controller is deinitialized only
                // after the window has closed.
                mainThread.Join();

                LogInfo($"Deinitialize workflow controller.");
                TestCenterTestManager.Instance.GetWorkflowController()?.DeInitialize();

                return ReturnCode.Ok;
            }
            catch (Exception e)
            {
                LogError(e);
                return ReturnCode.Error;
            }
            finally
            {
                // The deactivate all slots should conserve until last user release
                if (MultiInstance?.WasIncremented == true)
                {
                    // The instance counter is decremented only if this process incremented it, so
                    // a failed start cannot lower another instance's count.
                    if (MultiInstance.DecrementInstanceCounterAndDeactivateCurrentSlotIndex(true))
                    {
                        LogInfo($"TestCenter still {MultiInstance.InstanceCounter} times running. This instance will be closed");
                    }
                    else
                    {
                        LogInfo("Last instance will be closed");
                    }
                }

                // In case of problems we have to show the user that the application will be end force
                if (!string.IsNullOrEmpty(ForceExitMessage))
                {
                    LogInfo(ForceExitMessage);
                    // The message box is shown after the slot has been released, so a waiting user
                    // does not keep the slot occupied.
                    System.Windows.Forms.MessageBox.Show(ForceExitMessage, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                }

                // Runs even if startup failed before the mutex section, which is why it is
                // null-safe.
                MultiInstance?.Close();
            }
        }

        public App()
        {
            // Load settings
            try
            {
                IsBetaBannerVisible = Settings.Default.IsBetaBannerVisible;
            }
            catch (ConfigurationErrorsException ex)
            {
                // A corrupted user config shows up as a nested ConfigurationErrorsException. The
                // inner one carries the file name.
                var configurationErrorsException = ex.InnerException as ConfigurationErrorsException ?? ex;
                var file = ((ConfigurationException)configurationErrorsException).Filename;

                //Error Logging
                LogError(configurationErrorsException);
                
                //Delete possible corrupted file
                if (!string.IsNullOrEmpty(file))
                {
                    // The corrupt settings file is deleted, and the restart below then begins with
                    // default settings.
                    CalrefenFile.Delete(file);
                }

                //Restart application after closing
                Application.Current.Exit += (a, c) => { Process.Start(ResourceAssembly.Location); };
                // The constructor returns early here, so Babel, culture and theme are never set up
                // on this path.
                Application.Current.Shutdown();
                return;
            }
            IsBetaBannerVisible = Settings.Default.IsBetaBannerVisible;

            // Set babel message handling methods
            Babel.LogErrorDelegate1 = (msg) =>
            {
                CALREFEN.Common.Logging.Logger.Error("Babel", msg);
            };
            Babel.LogErrorDelegate2 = (ex) =>
            {
                CALREFEN.Common.Logging.Logger.Error("Babel", ex);
            };
            Babel.LogInformationDelegate = (msg) =>
            {
                CALREFEN.Common.Logging.Logger.Information("Babel", msg, false);
            };
            // Enable tracing in Babel
            Babel.TraceMissingBabelKeys = "true".Equals(ApplicationSettings.GetAppSetting(ApplicationSettings.AppConfigSettingKeys.TraceMissingBabelKeys, true), StringComparison.OrdinalIgnoreCase);
            Babel.MissingBabelKeysBasePath = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, LibraryDirectoryName, "Babel");
            // Load language files
            Babel.LoadBabelFiles();

            // Activate language handling
            Babel.MoveToFront(ApplicationName);
            // The UI and formatting culture are fixed to en-US whatever the system locale is.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Babel.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            UserInterface.RemoteDesktopMode = "True".Equals(ApplicationSettings.GetAppSetting("RemoteDesktopMode", true), StringComparison.OrdinalIgnoreCase);

            SetThemeDark();
        }

        /// <summary>
        /// SKF-2092 Workflow mode and Hardware serial number (Field service - Production Line - Delivery Test)
        /// </summary>
        private static void OnSetFieldServiceModeCommand(CommandLineCommand command)
        {
            TestCenterTestManager.Instance.ApplicationMode = TestCenterApplicationMode.FieldService;
        }

        /// <summary>
        /// SKF-2092 Workflow mode and Hardware serial number (Field service - Production Line - Delivery Test)
        /// </summary>
        private static void OnSetDeliveryTestModeCommand(CommandLineCommand command)
        {
            TestCenterTestManager.Instance.ApplicationMode = TestCenterApplicationMode.DeliveryTest;
        }

        /// <summary>
        /// SKF-2092 Workflow mode and Hardware serial number (Field service - Production Line - Delivery Test)
        /// </summary>
        private static void OnSetProductionModeCommand(CommandLineCommand command)
        {
            TestCenterTestManager.Instance.ApplicationMode = TestCenterApplicationMode.Production;
        }

        /// <summary>
        /// The desktop shortcut option concluded with setting the slot
        /// </summary>
        private static void OnSetSlotIndexCommand(CommandLineCommand command)
        {
            // The command line slot number is 1-based and stored 0-based. For example, "2" becomes
            // 1, and a value that is not a number becomes -1.
            TestCenterTestManager.Instance.PreferredSlotIndex = Int32.TryParse(command.Parameter[0], out int slotIndex) ? slotIndex - 1 : -1;
        }

        private static void OnImportTestSpecCommand(CommandLineCommand command)
        {
            _isSilentCommandLineMode = true;
            try
            {
                string testspecToImport = null;
                // Parameter[0] is indexed without a check. An exception from a missing argument is
                // caught and logged below.
                string pathOrFile = command.Parameter[0].Trim();
                string fileExtension = Tool.TestCenter.Constants.TestCenterFileExtension;
                if (Directory.Exists(pathOrFile))
                {
                    string[] testspecFiles = Directory.GetFiles(pathOrFile, "*" + fileExtension, SearchOption.TopDirectoryOnly);
                    if (testspecFiles.Length == 0)
                    {
                        LogWarn($"No testspec file available for '{pathOrFile}'.");
                    }
                    else
                    {
                        if (testspecFiles.Length > 1)
                        {
                            LogWarn($"More than one testspec file found in '{pathOrFile}'.");
                        }
                        // When there are several files, the first one returned by
                        // Directory.GetFiles is used. That order is not sorted.
                        testspecToImport = testspecFiles.First();
                    }
                }
                else if (CalrefenFile.Exists(pathOrFile))
                {
                    if (pathOrFile.EndsWith(fileExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        testspecToImport = pathOrFile;
                    }
                    else
                    {
                        LogWarn($"'{pathOrFile}' is not a testspec file.");
                    }
                }
                else
                {
                    LogWarn($"'{pathOrFile}' is not a valid path.");
                }

                if (testspecToImport != null)
                {
                    // Runs only after one valid .tcsf file has been chosen. Every other case has
                    // already logged a warning.
                    TestCenterTestManager.Instance.BackupAndCopyTestspec(testspecToImport);
                }
            }
            catch (Exception ex)
            {
                LogError($"Error importing Testspec ({ex.Message})");
            }
        }
        private static void OnCryptTestSpecCommand(CommandLineCommand command)
        {
            LogInfo("Starting crypting testspec.");
            _isSilentCommandLineMode = true;
            try
            {
                string packPw = command.Parameter[0];
                if (string.IsNullOrEmpty(packPw))
                {
                    LogError($"Password is empty.");
                    return;
                }

                string testspecFileToCrypt = command.Parameter[1];
                if (!CalrefenFile.Exists(testspecFileToCrypt))
                {
                    LogError("Testspec file does  not exist filename=" + testspecFileToCrypt);
                    return;
                }

                string destinationPath = command.Parameter[2];
                FileInfo destinationInfo = new FileInfo(destinationPath);
                // DirectoryName is null for a root path, and then no folder is created.
                if (destinationInfo.DirectoryName != null && !Directory.Exists(destinationInfo.DirectoryName))
                {
                    Directory.CreateDirectory(destinationInfo.DirectoryName);
                }

                LogInfo("Try to crypt TestSpec.");
                LogInfo($"Source path={testspecFileToCrypt}");
                LogInfo($"Destination path={destinationPath}");

                TestCenterTestManager.Instance.CryptTestspec(packPw, testspecFileToCrypt, destinationPath);

                // Success is judged only by whether the destination file exists, so a file left
                // over from an earlier run would also count as success.
                if (CalrefenFile.Exists(destinationPath))
                {
                    LogInfo("Testspec successfully crypted path=" + destinationPath);
                }
                else
                {
                    LogError($"Could not crypt testSpec.");
                }
            }
            catch (Exception ex)
            {
                LogError($"Error crypting Testspec");
                LogError(ex);
            }
        }

        /// <summary>
        /// Refresh the Settings and logger
        /// </summary>
        public static void ConfigureAppLogger(int activeSlot)
        {
            // Only if we changed it
            if (_lastActiveSlot == activeSlot && TcLog4NetWrapper.FilePathAppLogger != null)
            {
                return;
            }

            _lastActiveSlot = activeSlot;

            TcLog4NetWrapper.FilePathAppLogger = Path.Combine(
                TestCenterTestManager.Instance.GetApplicationLogDir(),
                TcLog4NetWrapper.GetLogFileNameAppLogger(activeSlot));
        }

        public static bool IsBetaBannerVisible { get; private set; }

        /// <summary>
        /// Gets a value indicating whether exit the application.
        /// The message has to be defined very well, because the application will be shutdown!!!
        /// </summary>
        /// <value>
        /// <c>true</c> if force exit current instance; otherwise, <c>false</c>.
        /// </value>
        public static bool ForceExit { get; set; }

        /// <summary>
        /// Gets or sets the force exit message.
        /// </summary>
        public static string ForceExitMessage { get; set; }

        /// <summary>
        /// Set the application Theme
        /// </summary>
        /// <param name="dark">default is set Darktheme</param>
        public static void SetThemeDark(bool dark = true)
        {
            string themeName = dark ? "dark" : "default";
            // Theme names are compared without case. If no theme matches, the current theme stays
            // as it is.
            Theme3Base defaultTheme = ThemeManager2.Instance.GlobalThemes.FirstOrDefault(x => x.Name.ToLower().Equals(themeName.ToLower()));
            if (defaultTheme is not null)
            {
                ThemeManager2.Instance.CurrentTheme = defaultTheme;
            }
        }

        #region logging

        static void LogInfo(string message, string context = null)
        {
            if (context == null)
            {
                // A null context falls back to "App" in every log helper.
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogInfo(message, context);
        }

        static void LogWarn(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogWarn(message, context);
        }

        static void LogError(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogError(message, context);
        }

        static void LogError(Exception e, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }
            TcLog4NetWrapper.LogError(e, context);
        }

        static string DefaultContext
        {
            get { return nameof(App); }
        }

        #endregion
    }
}
