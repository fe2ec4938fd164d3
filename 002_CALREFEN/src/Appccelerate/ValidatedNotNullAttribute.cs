/*
 * Marker attribute for parameters that one parameter may carry several times and that holds no
 * data.
 */
using System;

namespace Appccelerate
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
        public ValidatedNotNullAttribute()
        {
        }
    }
}
