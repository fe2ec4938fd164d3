/*
 * Exposes a named, read-only property on Theme3Base components whose value is found by walking up
 * the theme's parent chain. Nothing is stored on the descriptor. Reset, set and serialization are
 * all disabled, so it can only be read.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.Themeing
{
    public class OverrideThemePropertyDescriptor : PropertyDescriptor
    {
        public OverrideThemePropertyDescriptor(string name)
            : base(name, new Attribute[0])
        {
        }
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override object GetValue(object component)
        {
            // Starts at the component and follows Parent, returning the first non-null overrider
            // registered under this descriptor's name. A component that is not a Theme3Base, or a
            // chain with no match, yields null.
            for (var t = component as Theme3Base; t is not null; t = t.Parent)
            {
                var ov = t.GetOverrider(Name);
                if (ov is not null)
                {
                    return ov;
                }
            }

            return null;
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override Type ComponentType => typeof (Theme3Base);

        public override bool IsReadOnly => true;

        public override Type PropertyType => typeof (Theme3Base);

        public override bool SupportsChangeEvents => true;
    }
}
