/*
 * Attribute usable on any target that carries two public boolean flags, both false by default.
 */
using System;

namespace CALREFEN
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
