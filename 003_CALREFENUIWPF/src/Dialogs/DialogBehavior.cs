/*
 * Dialog options stored as bit flags, so values combine bitwise.
 */
using System;

namespace CALREFEN.UI.WPF.Dialogs;

[Flags]
public enum DialogBehavior
{
    Default = 0,
    StayOpenedInBackground = 1,
    DoNotCloseOtherDialogs = 2,
    ModalCancel = 4,
}
