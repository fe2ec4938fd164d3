/*
 * Marker attribute with no members, allowed only on method parameters.
 */
using System;
namespace CALREFEN.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }
}
