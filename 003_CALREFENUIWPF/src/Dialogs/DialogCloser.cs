using System.Linq;
using System.Windows;

namespace CALREFEN.UI.WPF.Dialogs
{
    /// <summary>
    /// Closes the application's dialog windows, that is every open window that has an owner.
    /// </summary>
    public static class DialogCloser
    {
        public static void Execute()
        {
            if (Application.Current == null)
                return;

            foreach (var window in Application.Current.Windows.OfType<Window>().Where(x => x.Owner != null).ToList())
                window.Close();
        }
    }
}
