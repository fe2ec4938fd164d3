/*
 * Line stroke style: Solid 0, Dotted 1, Slashed 2, SlashDotted 3, MediumDash 4. Each alias shares
 * a base value and repeats its Description.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum StrokeStyle
    {
        [Description("StrokeStyle_Solid")]
        Solid,
        [Description("StrokeStyle_Dotted")]
        Dotted,
        [Description("StrokeStyle_Slashed")]
        Slashed,
        [Description("StrokeStyle_SlashDotted")]
        SlashDotted,
        /// <summary>
        /// MediumDash is 4 and is the only member without a Description. Dash and Dashed are both
        /// 2.
        /// </summary>
        MediumDash,
        [Description("StrokeStyle_Dotted")]
        Dot = Dotted,
        [Description("StrokeStyle_Slashed")]
        Dash = Slashed,
        [Description("StrokeStyle_Slashed")]
        Dashed = Slashed,
        [Description("StrokeStyle_SlashDotted")]
        DashDot = SlashDotted,
        [Description("StrokeStyle_Solid")]
        ContinuousLine = Solid,
    }
}
