/*
 * Declares the delegate type for error-added notifications and the set of symbols a message dialog
 * can show.
 */
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Generic;
using CALREFEN.UI.WPF.Transitions;
using System.Windows;

namespace CALREFEN.UI.WPF.ViewModels
{
    #region Event Handler
    /// <summary>
    /// Handlers receive the sender and an ErrorAddedEventHandlerArgs instance, in the usual
    /// event-handler shape.
    /// </summary>
    public delegate void ErrorAddedEventHandler(object sender, ErrorAddedEventHandlerArgs args);
    #endregion

    //------------------------------------------------------------------------------------------------------
    #region Enums
    //------------------------------------------------------------------------------------------------------
    public enum MessageDialogCommonSymbol
    {
        /// <summary>
        /// Acknowledge has value 0, so it is the default for an unset field of this type.
        /// </summary>
        Acknowledge,
        Edit,
        New,
        Save,
        BusyAnimation,
        Warning
    }
    #endregion
}
