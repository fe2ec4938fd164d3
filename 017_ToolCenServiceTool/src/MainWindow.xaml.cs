using System.ComponentModel;
using System.Windows;
using CALREFEN.UI.WPF.Behaviors;
using Tool.CenServiceTool.ViewModels;
using System.Reflection;
using System.Windows.Documents;

namespace Tool.CenServiceTool;

public partial class MainWindow
{
    public MainWindow()
    {
        try
        {
            //setup the window behavior ot be consistent with other tools
            CustomWindowBehavior.SetIsEnabled(this, true);

            // The view model is attached before InitializeComponent so bindings resolve on first
            // load.
            try
            {
                //associate the view model with the window
                DataContext = MainWindowViewModel.Current;
                // Gives the view model a reference back to this window.
                MainWindowViewModel.Current.Window = this;
            }
            catch (Exception e)
            {
                // For now, I'm just going to swallow this for now until we get to a stable version.
            }

            InitializeComponent();
        }
        catch (Exception e)
        {
            // Setup failures are passed on to the caller with their original cause.
            throw;
        }

        // Runs only once setup above has completed.
        AppendVersionToTitle();
    }

    protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);
        var originalSource = e.OriginalSource;
    }

    private void Window_Closing(
        object? sender,
        CancelEventArgs e)
    {
        // The device connection is closed whenever the window closes, and closing is never
        // cancelled here.
        MainWindowViewModel.Current.Connection.Disconnect();
    }



    /// <summary>
    /// This function retrieves the current assembly version and appends it 
    /// onto the end of the main form's title.
    /// </summary>
    private void AppendVersionToTitle()
    {
        // The attribute only gates the append; the text shown is ApplicationInfo.FullVersion. With
        // a 24pt title the version is drawn at 16pt italic.
        if (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true).FirstOrDefault() is AssemblyFileVersionAttribute fileVersionAttribute)
        {
            double d = CenTitle.FontSize * 2 / 3;
            CenTitle.Inlines.Add(new Run($" {App.ApplicationInfo.FullVersion}")
            {
                FontStyle = FontStyles.Italic,
                FontSize = d,
            });
        }
    }

}
