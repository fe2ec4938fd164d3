/*
 * Names four vertical placements for content; each member's Description holds the enum name and
 * member name joined by an underscore.
 */
using System.ComponentModel;
namespace CALREFEN.Toolkit.Product
{
    public enum VerticalContentAlignment
    {
        [Description("VerticalContentAlignment_Top")] Top,
        [Description("VerticalContentAlignment_Center")] Center,
        [Description("VerticalContentAlignment_Bottom")] Bottom,
        [Description("VerticalContentAlignment_Stretch")] Stretch,
    }
}
