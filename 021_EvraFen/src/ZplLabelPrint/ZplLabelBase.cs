/*
 * Base for label objects that pair a ZplTemplate with named values for its placeholders. The
 * template comes from a literal string or from an embedded resource, by default one named after
 * the type's full name plus ".zpl". GetZplProperties uses reflection to collect each public
 * property marked with ZplLabelPropertyAttribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvraFen.ZplLabelPrint
{
    public abstract class ZplLabelBase : IZplLabel
    {
        public ZplTemplate ZplTemplate { get; protected set; }

        protected ZplLabelBase(string zplTemplate)
        {
            ZplTemplate = new ZplTemplate(zplTemplate);
        }

        protected ZplLabelBase(Assembly assembly, Type type)
            : this(assembly, type.FullName + ".zpl") { }

        protected ZplLabelBase(Assembly assembly, string resourceName)
        {
            ZplTemplate = new ZplTemplate(assembly, resourceName);
        }

        public virtual Dictionary<string, string> GetZplProperties()
        {
            var properties = new Dictionary<string, string>();

            foreach (var member in GetType().GetMembers())
            {
                if (member is PropertyInfo propertyInfo)
                {
                    var attributes = propertyInfo.GetCustomAttributes(typeof(ZplLabelPropertyAttribute), true);

                    foreach (var attribute in attributes)
                    {
                        if (attribute is ZplLabelPropertyAttribute labelAttribute)
                        {
                            // The key is the attribute's Name, or the property name when Name is
                            // blank. Dictionary.Add throws if two marked properties resolve to the
                            // same key, and a null property value is stored as a null entry.
                            properties.Add(
                                string.IsNullOrWhiteSpace(labelAttribute.Name) ? propertyInfo.Name : labelAttribute.Name,
                                propertyInfo.GetValue(this)?.ToString()
                            );
                        }
                    }
                }
            }

            return properties;
        }
    }
}
