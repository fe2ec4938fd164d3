/*
 * Two small enums: FluidMoveScope (Self, Children) and TagType (Element, DataContext).
 */
namespace Microsoft.Expression.Interactivity.Layout;

public enum FluidMoveScope
{
    Self,
    Children,
}

public enum TagType
{
    Element,
    DataContext,
}
