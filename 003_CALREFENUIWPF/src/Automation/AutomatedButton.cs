/*
 * Wraps a WPF button so automation can press it by running its bound command, doing nothing when
 * the command is missing or cannot execute.
 */
using System.Windows.Controls.Primitives;

namespace CALREFEN.UI.WPF.Automation;

public class AutomatedButton
{
    private readonly ButtonBase _button;

    internal AutomatedButton(ButtonBase button)
    {
        _button = button;
    }

    public void Click()
    {
        if (_button.Command?.CanExecute(_button.CommandParameter) == true)
        {
            _button.Command.Execute(_button.CommandParameter);
        }
    }
}
