/*
 * Abstract base attribute whose protected constructor restricts creation to subclasses.
 */
using System;

namespace CALREFEN.Common.Reflection
{
    public abstract class ReflectionTargetAttribute : Attribute
    {
        protected ReflectionTargetAttribute()
        {
        }
    }
}
