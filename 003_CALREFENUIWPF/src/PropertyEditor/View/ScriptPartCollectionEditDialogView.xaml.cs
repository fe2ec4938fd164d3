/*
 * Lets the user jump from a reported error to the matching spot in the dialog's text boxes. A
 * click on the error text is turned into a line index. That line is read for a leading
 * "line,column:" pair, and the caret is moved into whichever text box covers that line. Lines are
 * counted across all text boxes in visual tree order. When the error text's data context becomes a
 * ModelCheckResultViewModel, the first error line is focused once the application is idle.
 */
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Views;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

using Math = System.Math;

/// <summary>
/// Interaction logic for ScriptPartCollectionEditDialogView.xaml
/// </summary>
public partial class ScriptPartCollectionEditDialogView : MessageDialogView
{
    public ScriptPartCollectionEditDialogView()
    {
        InitializeComponent();
    }

    private void Error_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        double y = e.GetPosition(ErrorText).Y;

        FocusOnClickedErrorText(y);
    }

    private void Error_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (ErrorText.DataContext is ModelCheckResultViewModel)
        {
            // Deferred to idle priority so that the new error text has been laid out before its
            // height is read.
            ThreadingOperations.BeginInvokeInAppThread(() =>
            {
                FocusOnClickedErrorText(0);
            },
            DispatcherPriority.ApplicationIdle);
        }
    }

    private void FocusOnClickedErrorText(double yClickPos)
    {
        var lines = ErrorText.Text?.Split(["\r\n", "\r", "\n"], StringSplitOptions.None);

        if (lines is null || lines.Length == 0)
        {
            return;
        }

        // Treats every line as having equal height. Example: height 110, padding 5 and 5, and 4
        // lines give 25 each; a click at y=60 gives floor(55/25) = 2, the third line.
        var lineHeight = (ErrorText.ActualHeight - ErrorText.Padding.Top - ErrorText.Padding.Bottom) / lines.Length;

        var clickedLine = (int)Math.Floor((yClickPos - ErrorText.Padding.Top) / lineHeight);

        // Clamps clicks in the padding or past the last line to the first or last line.
        clickedLine = Math.Max(Math.Min(clickedLine, lines.Length - 1), 0);

        // The match is not anchored, so the first "digits,digits:" sequence anywhere in the line
        // is used.
        var match = new Regex(@"(\d+)[,](\d+)[:].*")
            .Match(lines[clickedLine]);

        if (match.Success
            && int.TryParse(match.Groups[1].Value, out int targetLine)
            && int.TryParse(match.Groups[2].Value, out int targetColumn))
        {
            int currentLineCount = 1;
            foreach (var textBox in this.EnumerateVisualDescendantsDepthFirst().OfType<TextBox>().ToList())
            {
                if (currentLineCount + textBox.LineCount - 1 >= targetLine)
                {
                    textBox.CaretIndex = textBox.GetCharacterIndexFromLineIndex(targetLine - currentLineCount) + targetColumn - 1;
                    textBox.Focus();
                    return;
                }

                currentLineCount += textBox.LineCount;
            }
        }
    }
}
