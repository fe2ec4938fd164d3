/*
 * Single callback with a sender and ResultViewsEventArgs, in the shape of an event handler.
 */
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public interface IResultViewsEventListener
    {
        void OnViewsEvent(object sender, ResultViewsEventArgs args);
    }
}
