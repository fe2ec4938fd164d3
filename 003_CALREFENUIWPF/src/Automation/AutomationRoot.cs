/*
 * Starting object for automation requests; each read of MainWindow wraps the application's current
 * main window.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Automation;

public class AutomationRoot
{
    public AutomatedWindow MainWindow => new(Application.Current.MainWindow);
}
