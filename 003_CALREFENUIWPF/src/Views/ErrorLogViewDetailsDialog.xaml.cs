/*
 * Code-behind for a dialog that shows one logged error taken from an ErrorLogItemViewModel in its
 * DataContext. OK closes the window. Save opens a save-file dialog through
 * MessageDialogHostViewModel with a time-stamped default name, and the save action writes the text
 * that GetErrorInfo builds from the exception and its inner-exception chain.
 */
using System;
using System.Text;
using System.Windows;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for ErrorLogViewDetailsDialog.xaml
    /// </summary>
    public partial class ErrorLogViewDetailsDialog
    {
        public ErrorLogViewDetailsDialog()
        {
            // Enabled before InitializeComponent, so the behavior is already set when the XAML
            // content is loaded.
            CustomWindowBehavior.SetIsEnabled(this, true);
            InitializeComponent();
        }

        void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            var saveAction = new Action<string>((file) =>
            {
                CalrefenFile.WriteAllText(file, GetErrorInfo());
            });

            // The time format uses hyphens in place of colons, and EncodeFilename is applied to
            // the name before the ".txt" extension is appended.
            new MessageDialogHostViewModel().ShowSaveFileDialog("Save Error Details", "Text files|*.txt", $"Error details {CalrefenDateTime.Now:yyyy-MM-dd HH-mm-ss}".EncodeFilename() + ".txt", saveAction);
        }

        string GetErrorInfo()
        {
            // DataContext must be an ErrorLogItemViewModel, or this cast throws; a null Error
            // gives an empty file.
            var error = ((ErrorLogItemViewModel)DataContext).Error;
            if (error == null)
                return string.Empty;

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(error.ToString());
            // Walks the chain from outermost to innermost and puts a separator line before each
            // inner exception, so an error with two nested inner exceptions yields three blocks
            // and two separators.
            for (var innerException = error.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                stringBuilder.AppendLine("------------------------------------------------------------------------------------------------------");
                stringBuilder.AppendLine(innerException.ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
