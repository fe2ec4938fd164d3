using System;
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    /// <summary>
    /// This class holds arguments for the <see cref="CALREFEN.UI.WPF.PropertyEditor.ViewModel.PropertyEditorViewModel.OnCreateItem"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PropertyEditorViewModelCreateItemEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the property to be displayed via resulting item.
        /// </summary>
        public IProperty Property { get; private set; }

        /// <summary>
        /// Gets additional information to be used when creating resulting item.
        /// </summary>
        public PropertyEditorViewModelCreateItemContext Context { get; private set; }

        /// <summary>
        /// Gets or sets the resulting item.
        /// </summary>
        public PropertyListItemViewModel Item { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEditorViewModelCreateItemEventArgs"/> class.
        /// </summary>
        /// <param name="property">The property for item creation.</param>
        /// <param name="context">Additional information for item creation.</param>
        public PropertyEditorViewModelCreateItemEventArgs(IProperty property, PropertyEditorViewModelCreateItemContext context)
        {
            // Item is left unset so that handlers can tell whether an earlier handler has already
            // produced one.
            Property = property;
            Context = context;
        }
    }
}
