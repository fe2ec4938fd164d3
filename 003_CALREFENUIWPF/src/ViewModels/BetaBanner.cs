/*
 * Holds one static, settable Visibility value shared by the whole application.
 */
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using CALREFEN.Platform.Windows.Io.Mail;

namespace CALREFEN.UI.WPF.ViewModels;

public static class BetaBanner
{
    public static Visibility Visibility { get; set; }
}
