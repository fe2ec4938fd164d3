/*
 * Marks a property to be picked up by ZplLabelBase.GetZplProperties; a non-blank Name replaces the
 * property name as the placeholder key.
 */
using System;

namespace EvraFen.ZplLabelPrint
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ZplLabelPropertyAttribute : Attribute
    {
        public string Name { get; set; }

        public ZplLabelPropertyAttribute() { }

        public ZplLabelPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}
