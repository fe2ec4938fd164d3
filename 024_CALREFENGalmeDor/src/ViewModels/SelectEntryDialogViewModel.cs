/*
 * Builds and shows selection dialogs. Each overload creates the content view model from the
 * entries and places it in a TextAndCaption message dialog with OK, optional alternative and
 * cancel buttons. It then links the content back to the dialog and hands the dialog to the host.
 * Overloads taking Action<SelectEntry> build single selection; the one taking
 * Action<List<SelectEntry>> builds multi selection. The content's Dialog is set before the dialog
 * is shown, so the OK commands can close it through that property.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels;

public static class SelectEntryDialogViewModel
{
    #region Overloads

    public static void Show(List<SelectEntry> devices, Action<SelectEntry> okAction, MessageDialogHostViewModel host, string caption)
    {
        // Forwards a null cancel action to the overload below.
        Show(devices, okAction, null, host, caption);
    }

    public static void Show(List<SelectEntry> devices, Action<SelectEntry> okAction, Action cancelAction, MessageDialogHostViewModel host, string caption)
    {
        var content = new SelectEntryDialogContentViewModel(devices, okAction);
        // The button is bound to the content's OkCommand, so it is enabled only while the
        // selection allows it.
        var okButton = new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand, false, false);
        // Only this overload gives the cancel button an action; cancelAction is null when called
        // through the overload above.
        var cancelButton = new MessageDialogButtonViewModel("Cancel".Localize(), cancelAction, true, true, true);
        var messageDialog = new MessageDialogViewModel(MessageDialogStyle.TextAndCaption, null, caption, null, content, okButton, cancelButton);
        content.Dialog = messageDialog;
        host.ShowDialog(messageDialog);
    }

    /// <summary>
    /// Multi-selection variant; its cancel button carries no action.
    /// </summary>
    public static void Show(List<SelectEntry> devices, Action<List<SelectEntry>> okAction, MessageDialogHostViewModel host, string caption)
    {
        var content = new SelectEntryDialogContentViewModel(devices, okAction);
        var okButton = new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand, false, false);
        var messageDialog = new MessageDialogViewModel(MessageDialogStyle.TextAndCaption, null, caption, null, content, okButton, new MessageDialogButtonViewModel("Cancel".Localize(), true, true));
        content.Dialog = messageDialog;
        host.ShowDialog(messageDialog);
    }

    public static void Show(List<SelectEntry> devices, Action<SelectEntry> action1, Func<SelectEntry, bool> canExecuteAction1, string action1Label, Action<SelectEntry> action2, Func<SelectEntry, bool> canExecuteAction2, string action2Label, MessageDialogHostViewModel host, string caption)
    {
        var content = new SelectEntryDialogContentViewModel(devices, action1, canExecuteAction1, action2, canExecuteAction2);
        MessageDialogViewModel messageDialog;
        // The alternative button is added only when action2 is given. Otherwise the content's
        // AlternativeOkCommand is built but placed on no button.
        if(action2 is not null)
        {
            // Button labels come from the caller here rather than from localized defaults; only
            // Cancel is localized.
            var okButton = new MessageDialogButtonViewModel(action1Label, content.OkCommand, false, false);
            var altButton = new MessageDialogButtonViewModel(action2Label, content.AlternativeOkCommand, false, false);
            var cancelButton = new MessageDialogButtonViewModel("Cancel".Localize(), true, true);
            messageDialog = new MessageDialogViewModel(MessageDialogStyle.TextAndCaption, null, caption, null, content, okButton, altButton, cancelButton);
        }
        else
        {
            var okButton = new MessageDialogButtonViewModel(action1Label, content.OkCommand, false, false);
            var cancelButton = new MessageDialogButtonViewModel("Cancel".Localize(), true, true);
            messageDialog = new MessageDialogViewModel(MessageDialogStyle.TextAndCaption, null, caption, null, content, okButton, cancelButton);
        }
        content.Dialog = messageDialog;
        host.ShowDialog(messageDialog);
    }

    #endregion
}
