/*
 * Empty marker attribute for methods, parameters, properties, delegates and fields; it carries no
 * data.
 */
using System;

namespace CALREFEN.Annotations
{
    [AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
    AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemCanBeNullAttribute : System.Attribute
    {
    }
}
