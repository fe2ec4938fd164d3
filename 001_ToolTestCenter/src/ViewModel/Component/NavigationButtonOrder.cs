/*
 * Gives each wizard navigation button kind a number, in steps of ten, with Cancel highest at 100.
 */
namespace Tool.TestCenter.ViewModel.Component
{
    public enum NavigationButtonOrder
    {
        Forward = 10,
        Backward = 20,
        Repeat = 30,
        Reset = 40,
        NewDevice = 50,
        SummaryPage = 60,
        Cancel = 100
    }
}
