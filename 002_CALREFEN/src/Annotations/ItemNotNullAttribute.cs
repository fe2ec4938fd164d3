/*
 * Empty marker attribute allowed on parameters, fields, properties, delegates and methods, with no
 * members of its own.
 */
using System;

namespace CALREFEN.Annotations
{
    [AttributeUsage(
      AttributeTargets.Parameter
      | AttributeTargets.Field
      | AttributeTargets.Property
      | AttributeTargets.Delegate
      | AttributeTargets.Method)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }
}
