/*
 * Marker shape for mapped view points, running from None at 0 through Circle, Diamond, Square,
 * Triangle and Cross to Plus at 6. Values follow declaration order, so inserting a member shifts
 * every later value.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    public enum MappedViewPointShape
    {
        [Description("MappedViewPointShape_None")]
        None,
        [Description("MappedViewPointShape_Circle")]
        Circle,
        [Description("MappedViewPointShape_Diamond")]
        Diamond,
        [Description("MappedViewPointShape_Square")]
        Square,
        [Description("MappedViewPointShape_Triangle")]
        Triangle,
        [Description("MappedViewPointShape_Cross")]
        Cross,
        [Description("MappedViewPointShape_Plus")]
        Plus,
    }
}
