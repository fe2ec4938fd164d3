/*
 * Starts the tool: registers a driver assembly with the framework, points native DLL lookup at the
 * CALREFEN folder and initializes the framework. It then runs the WPF application on its own STA
 * thread, and Main waits on that thread until the application exits.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.Platform.Windows;
using CALREFEN.Toolkit.Storage;
using System.Threading;

namespace Tool.CenServiceTool;

public partial class App
{
    public const string ApplicationName = "CenServiceTool";

    private static readonly Assembly Assembly = Assembly.GetExecutingAssembly();

    internal static readonly ApplicationInfo ApplicationInfo = new(ApplicationName, ApplicationName, Assembly)
    {
        IncludeVersionInDirectoryOrFilename = false,
    };

    private const string LibraryDirectoryName = "CALREFEN";

    [STAThread]
    public static void Main()
    {
        CALREFEN.Framework.AssemblyBaseList = new[] { "CALREFEN.Driver.Spectrometer.Centaurus.Usb.Legacy.dll" };
        // The DLL search directory has to be set before CALREFEN.Framework.Initialize so that native
        // libraries under the CALREFEN folder resolve.
        DllDirectoryUtility.SetDllDirectory(Assembly, LibraryDirectoryName);

        CALREFEN.Framework.Initialize();

        // The banner's visibility is set before any App exists, based on whether this build is a
        // prerelease.
        BetaBanner.Visibility = ApplicationInfo.IsPrerelease ? Visibility.Visible : Visibility.Hidden;
        var thread = new Thread(() =>
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        });
        // WPF needs an STA thread, and Join keeps Main from returning while the application is
        // still running.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }

    public App()
    {
        SciChartUtils.RegisterLicense();
    }
}
