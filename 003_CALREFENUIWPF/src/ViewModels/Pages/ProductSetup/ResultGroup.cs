/*
 * Plain holder pairing a process controller name and display name with a result graph.
 */
using CALREFEN.Toolkit.Model;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

public class ResultGroup
{
    public string ProcessControllerName { get; set; }
    public string DisplayName { get; set; }
    public ResultGraph ResultGraph { get; set; }
}
