using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Tool.TestCenter.Themes;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.PhotometricVerification;
using CALREFEN.UI;
using EvraFen.QualityData;

namespace Tool.TestCenter.ViewModel.Generic
{
    /// <summary>
    /// Results are named by button position. Button2 and Button3 mean the second and third button
    /// of the chosen UserMessageType. UnKnown, value 0, means no button result.
    /// </summary>
    public enum ButtonResult
    {
        UnKnown,
        ButtonOk,
        Button2,
        Button3,
        /// <summary>The dialog was closed without pressing one of its buttons.</summary>
        ButtonClose,
        /// <summary>Other name of ButtonOk: the first button.</summary>
        Button1 = ButtonOk
    }
}
