namespace Tool.CenServiceTool;

/// <summary>
/// Indices of the main window's tabs, in the order MainWindow.xaml lists them.
/// </summary>
public enum Tabs
{
    Connection,
    DeviceInformation,
}
