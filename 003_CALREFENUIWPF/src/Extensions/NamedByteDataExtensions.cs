using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Extensions
{
    /// <summary>
    /// Dialog helpers for <see cref="NamedByteData"/>.
    /// </summary>
    public static class NamedByteDataExtensions
    {
        /// <summary>
        /// Asks for a file (the data's own name offered) and saves the data there; a failure is shown on the dialog host.
        /// </summary>
        public static void Save(this NamedByteData file, MessageDialogHostViewModel dialogHost)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = file.Name };
            if (dialog.ShowDialog() != true)
                return;

            try
            {
                file.Save(dialog.FileName);
            }
            catch (Exception ex)
            {
                dialogHost.ShowDialog(MessageDialogStyle.Error, "Save attached data".Localize(), ex.Message, MessageDialogButtonViewModel.Ok);
            }
        }
    }
}
