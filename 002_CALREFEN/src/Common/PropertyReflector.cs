/*
 * Links properties marked with PropertyAttribute to their reflected PropertyInfo, and optionally
 * to a target object, so they can be read, defaulted and written generically. The Type and object
 * overloads of GetProperties scan public members and reject duplicate names; the array overload
 * turns attributes into a PropertyCollection of current values and metadata; SetProperties and
 * CreateDefaultProperties write values back through the attributes.
 */
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Common
{
    public static class PropertyReflector
    {
        public static void CreateDefaultProperties(IEnumerable<PropertyAttribute> properties)
        {
            foreach (PropertyAttribute property in properties)
            {
                // Only writable properties with a non-null default are set, so a null default
                // never overwrites the current value.
                if (property.CanWrite && property.DefaultValue != null)
                {
                    property.SetValue(property.DefaultValue);
                }
            }
        }

        public static PropertyAttribute[] GetProperties(Type type)
        {
            List<PropertyAttribute> result = new List<PropertyAttribute>();

            // GetMembers with no binding flags returns public members only, so non-public
            // properties are never picked up.
            MemberInfo[] infos = type.GetMembers();
            foreach (MemberInfo info in infos)
            {
                PropertyInfo pInfo = info as PropertyInfo;

                if (pInfo != null)
                {
                    object[] attributes = pInfo.GetCustomAttributes(typeof(PropertyAttribute), true);

                    foreach (var att in attributes)
                    {
                        // Each PropertyAttribute found on a property becomes its own entry, bound
                        // to that PropertyInfo.
                        PropertyAttribute pAtt = att as PropertyAttribute;

                        if (pAtt != null)
                        {
                            pAtt.PropertyInfo = pInfo;
                            
                            result.Add(pAtt);
                        }
                    }
                }
            }

            // Names are compared after ToLower, so 'Gain' and 'gain' count as duplicates and throw
            // ComposableException; the pairwise scan is quadratic in the number of attributes.
            foreach (PropertyAttribute pAtt in result)
            {
                string name = pAtt.Name.ToLower();
                foreach (PropertyAttribute pAtt2 in result)
                {
                    // It can be compared by reference, too
                    if (pAtt != pAtt2 && name.Equals(pAtt2.Name.ToLower()))
                    {
                        throw new ComposableException(string.Format("Duplicate property definition '{0}'", name));
                    }
                }
            }

            return result.ToArray();
        }

        public static List<PropertyAttribute> GetProperties(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            List<PropertyAttribute> result = new List<PropertyAttribute>();

            MemberInfo[] infos = obj.GetType().GetMembers();
            foreach (MemberInfo info in infos)
            {
                PropertyInfo pInfo = info as PropertyInfo;

                if (pInfo != null)
                {
                    object[] attributes = pInfo.GetCustomAttributes(typeof(PropertyAttribute), true);

                    foreach (var att in attributes)
                    {
                        PropertyAttribute pAtt = att as PropertyAttribute;

                        if (pAtt != null)
                        {
                            pAtt.PropertyInfo = pInfo;
                            // Unlike the Type overload, each attribute is bound to obj as its
                            // Target as well as to its PropertyInfo.
                            pAtt.Target = obj;

                            result.Add(pAtt);
                        }
                    }
                }
            }

            foreach (PropertyAttribute pAtt in result)
            {
                string name = pAtt.Name.ToLower();
                foreach (PropertyAttribute pAtt2 in result)
                {
                    // It can be compared by reference, too
                    if (pAtt != pAtt2 && name.Equals(pAtt2.Name.ToLower()))
                    {
                        throw new ComposableException(string.Format("Duplicate property definition '{0}'", name));
                    }
                }
            }

            return result;
        }

        public static PropertyCollection GetProperties(PropertyAttribute[] attributes)
        {
            PropertyCollection results = new PropertyCollection();

            foreach (PropertyAttribute attribute in attributes)
            {
                // Each Property takes the attribute's value from GetValue at the moment of this
                // call, along with its display metadata.
                results.Add(new Property(attribute.Name, attribute.PropertyType, attribute.GetValue()) {
                    Category = attribute.Category,
                    DisplayName = attribute.DisplayName,
                    Description = attribute.Description,
                    FileExtensions = attribute.FileExtensions,
                    IsReadOnly  = attribute.IsReadonly,
			        IsVisible=attribute.IsVisible
                });
            }

            return results;
        }

        public static void SetProperties(object target, IPropertyCollection properties)
        {
            // Attributes are rediscovered from the target on every call, binding them to target
            // before any value is written.
            var attributes = GetProperties(target);

            foreach (var attribute in attributes)
            {
                // Matching here uses case-sensitive == on Name, unlike the case-insensitive
                // duplicate check, and takes the first match; attributes with no match keep their
                // current values and extra entries in properties are ignored.
                var property = properties.FirstOrDefault((x) => x.Name == attribute.Name);
                if (property != null)
                {
                    attribute.SetValue(property.Value);
                }
            }
        }
    }
}
