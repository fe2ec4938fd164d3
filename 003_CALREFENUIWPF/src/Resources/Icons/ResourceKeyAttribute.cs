/*
 * Attribute placed on fields to supply an explicit resource key; GlyphIcon reads Key from
 * KnownGlyphIcon members to override the name-derived key.
 */
using System;

namespace CALREFEN.UI.WPF.Resources.Icons
{
    [AttributeUsage(System.AttributeTargets.Field, Inherited = false)]
    public sealed class ResourceKeyAttribute : Attribute
    {
        public string Key { get; set; }

        public ResourceKeyAttribute() { }
        public ResourceKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
