/*
 * Vertical alignment: Top, which is 0 and the default, Center 1, Bottom 2 and Stretch 3.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum VerticalContentAlignment
    {
        [Description("VerticalContentAlignment_Top")]
        Top,
        [Description("VerticalContentAlignment_Center")]
        Center,
        [Description("VerticalContentAlignment_Bottom")]
        Bottom,
        [Description("VerticalContentAlignment_Stretch")]
        Stretch,
    }
}
