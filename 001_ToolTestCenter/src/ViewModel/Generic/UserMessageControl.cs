/*
 * Defines the button style choice, which has a single value, and the kinds of user message.
 * UnKnown is the default value 0, and the kinds run from Ok through the Continue, GoBack and Skip
 * variants.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Tool.TestCenter.Themes;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.PhotometricVerification;
using CALREFEN.UI;

namespace Tool.TestCenter.ViewModel.Generic
{
    public enum ButtonStyle
    {
        defaultButton
    }

    public enum UserMessageType
    {
        UnKnown,
        Ok,
        OkRetry,
        YesNo,
        OkCancel,
        OkNok,
        OkNokFixed,
        RetryCancel,
        Restart,
        ContinueGoBackSkip,
        ContinueNoGoBackSkip,
        NoContinueGoBackSkip,
        NoContinueNoGoBackSkip

    }
}
