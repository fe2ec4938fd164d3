/*
 * Event data that carries one property list item, set at construction and read-only to handlers.
 */
using System;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class PropertyEditorItemLocalizedEventArgs : EventArgs
    {
        #region Properties

        public PropertyListItemViewModel Item { get; private set; }

        #endregion

        #region Constructors

        public PropertyEditorItemLocalizedEventArgs(PropertyListItemViewModel item)
        {
            Item = item;
        }

        #endregion
    }
}
