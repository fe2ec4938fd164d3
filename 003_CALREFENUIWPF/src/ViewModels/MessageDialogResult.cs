/*
 * Describes how a message dialog ended: the dialog itself, whether it was canceled, and the index
 * of the button used. The generic form copies all three from an existing result and adds a typed
 * value.
 */
namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogResult
    {
        public MessageDialogViewModel Dialog { get; }
        public bool Canceled { get; }
        public int ButtonIndex { get; }

        public MessageDialogResult(MessageDialogViewModel dialog, bool canceled = false, int buttonIndex = 0)
        {
            Dialog = dialog;
            Canceled = canceled;
            ButtonIndex = buttonIndex;
        }
    }

    public class MessageDialogResult<T> : MessageDialogResult
    {
        public T Value {get; }

        public MessageDialogResult(MessageDialogResult baseResult, T value) : base(baseResult.Dialog, baseResult.Canceled, baseResult.ButtonIndex)
        {
            Value = value;
        }
    }
}
