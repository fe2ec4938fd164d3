/*
 * Loads the configuration of a test-center application and hands out its root as an
 * ITestCenterApplicationController. On application registration it loads the application-specific
 * configuration only as a check: the result is discarded and any exception is swallowed.
 * LoadTestEquipmentOscx loads the system configuration, caches the root when it is a test-center
 * controller, and gives a warning text when the root is missing, is only an equipment, or has
 * another type. Once a controller is cached, later calls return it without loading again; while
 * nothing is cached, every call loads again.
 */
using CALREFEN;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using ApplicationInfo = CALREFEN.Toolkit.Storage.ApplicationInfo;
using System.Reflection;


namespace Tool.TestCenter.AppController.Composable
{
    public class TestCenterApplicationManager : ComposableManagerBase
    {
        /// <summary>
        /// Filled only by LoadTestEquipmentOscx, and used there to skip reloading.
        /// </summary>
        private ITestCenterApplicationController _testCenterController;
        public TestCenterApplicationManager()
            : base(App.ApplicationInfo)
        {
        }

        /// <summary>
        /// Every registration type is handled the same way; the old and new application infos are
        /// not used.
        /// </summary>
        protected override void OnApplicationRegistration(ApplicationRegistrationType appRegType, ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo
            , string configPath)
        {
            // Check if system identification is complete.
            CheckSystemConfiguration(configPath);
        }

        private void CheckSystemConfiguration(string configPath)
        {
            // configPath is not used, and the loaded controller is discarded.
            LoadTestCenterApplicationController();
        }

        private ITestCenterApplicationController LoadTestCenterApplicationController()
        {
            try
            {
                // Any exception while loading gives null, as does a root that is not an
                // ITestCenterApplicationController.
                return LoadAppSpecificSystemConfiguration() as ITestCenterApplicationController;
            }
            catch
            {
            }
            return null;
        }

        protected override void OnApplicationUnregistration(ApplicationInfo applicationInfo)
        {
        }

        /// <summary>
        /// Exposes the base RootComposable without changing it.
        /// </summary>
        public IComposable Root => RootComposable;


        public ITestCenterApplicationController LoadTestEquipmentOscx(out string logWarn)
        {
            logWarn = null;
            // A cached controller is returned with no warning and no reload.
            if (_testCenterController != null) return _testCenterController;
            LoadSystemConfiguration();
            if (RootComposable == null)
            {
                // No root was loaded, so the result will be null.
                logWarn = "Oscx configuration not available.";
            }
            else if (RootComposable is IEquipment)
            {
                // A root that is an equipment gets this warning even if it also implements the
                // controller interface.
                logWarn =
                    "Oscx configurations with just an equipment are not supported. Use a TestCenter Application Controller as the root element of the configuration.";
            }
            else
            {
                if (RootComposable is ITestCenterApplicationController controllerToLoad)
                    _testCenterController = controllerToLoad;
                else
                {
                    logWarn =
                        "Incompatible Oscx configuration. Use a TestCenter Application Controller as the root element of the configuration.";
                }
            }
            // The result depends only on this cast, so the warning text and the returned
            // controller are set independently of each other.
            _testCenterController = RootComposable as ITestCenterApplicationController;

            return _testCenterController;
        }

        protected override Assembly GetApplicationCoreAssembly()
        {
            // Returns the assembly that contains this manager, which the base class treats as the
            // application core assembly.
            return Assembly.GetExecutingAssembly();
        }
    }
}
