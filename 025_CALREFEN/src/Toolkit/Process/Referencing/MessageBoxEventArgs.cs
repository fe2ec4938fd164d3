/*
 * Carries a message box request from the referencing process to the UI handler and back. The
 * constructor fixes caption, text, button set and icon; PrepareButtons fills the localized button
 * labels and the optional help label; the handler writes its answer into Response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Toolkit.Process.Referencing
{
  /// <summary>
  /// Event data for a message box request
  /// </summary>
  public class MessageBoxEventArgs : EventArgs
  {
    #region Readonly Properties

    public readonly string Caption;
    public readonly string Msg;
    public readonly MessageBoxButton Button;
    public readonly MessageBoxImage Image;

    #endregion

    #region Writable Properties
    /// <summary>
    /// Left null until a handler answers, and callers read null as no answer.
    /// </summary>
    public IInputResponse Response;
    public string[] ButtonLabels { get; set; }
    public string HelpButton { get; set; }

    #endregion


    /// <summary>
    /// show message box using buttons 
    /// </summary>
    public MessageBoxEventArgs( string caption, string msg, MessageBoxButton button = MessageBoxButton.OKCancel,
      MessageBoxImage image = MessageBoxImage.Asterisk )
    {
      Caption = caption;
      Msg = msg;
      Button = button;
      Image = image;
    }

    public void PrepareButtons( IEnumerable<string> buttons, bool addHelp )
    {
      var tempButtons = new List<string>();
      // Custom labels are used only when the sequence has items; null or empty falls back to
      // defaults from Button. For example, YesNoCancel gives localized Yes, No and Cancel labels.
      if ( null == buttons || !buttons.Any() )
        switch ( Button )
        {
          case MessageBoxButton.OK:
            tempButtons.Add( "Button_Ok".Localize() );
            break;
          case MessageBoxButton.OKCancel:
            tempButtons.Add( "Button_Ok".Localize() );
            tempButtons.Add( "Button_Cancel".Localize() );
            break;
          case MessageBoxButton.YesNo:
            tempButtons.Add( "Button_Yes".Localize() );
            tempButtons.Add( "Button_No".Localize() );
            break;
          case MessageBoxButton.YesNoCancel:
            tempButtons.Add( "Button_Yes".Localize() );
            tempButtons.Add( "Button_No".Localize() );
            tempButtons.Add( "Button_Cancel".Localize() );
            break;
        }
      else //apply given buttonLabels
        tempButtons = buttons.Select( label => label.Localize() ).ToList();

      // Without help, the label is an empty string rather than null. Each call replaces both
      // HelpButton and ButtonLabels.
      HelpButton = addHelp ? "Button_Help".Localize() : "";
      ButtonLabels = tempButtons.ToArray();
    }
  }
}
