/*
 * Interaction item with an IsHot flag that can be read, set and change-notified.
 */
using System.ComponentModel;

namespace CALREFEN.UI.WPF.Base;

public interface IHotHighlightInteractionItem : IInteractionItem, INotifyPropertyChanged
{
    bool IsHot { get; set; }
}
