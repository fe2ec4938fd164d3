using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="Border"/> for the indication of the outcome of a model
    /// check in a <see cref="ModelCheckResultView"/>.
    /// </summary>
    public class ModelCheckResultIndicationBorder : Border
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ModelCheckResultIndicationBorder"/>.
        /// </summary>
        public ModelCheckResultIndicationBorder()
        {
            // Points style lookup at this subclass instead of the plain Border look.
            DefaultStyleKey = typeof(ModelCheckResultIndicationBorder);
        }
    }
}
