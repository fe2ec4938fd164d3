/*
 * Extension methods that read and write fields and properties, fetch the delegate behind an event
 * and invoke methods by name through reflection, either on an object's runtime type or, for static
 * members, on a given Type. The instance lookups search public and non-public instance members,
 * and the static lookups search public and non-public static members. GetFieldValue,
 * GetPropertyValue and SetFieldValue return null or do nothing when the name is unknown. The
 * event, method and static field and getter helpers use the lookup result directly, so an unknown
 * name throws NullReferenceException. Both property setters instead climb the base types and throw
 * when no writable property is found.
 */
using System;
using System.Reflection;

namespace CALREFEN.Common.Reflection
{
    public static class ReflectionHelper
    {
        #region Instance

        /// <summary>
        /// obj is dereferenced through GetType, so a null obj throws. Private fields declared on a
        /// base class are not returned by the lookup on the derived runtime type.
        /// </summary>
        public static object GetFieldValue(this object obj, string fieldName)
        {
            var type = obj.GetType();
            var fi = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return fi?.GetValue(obj);
        }

        public static T GetFieldValue<T>(this object obj, string fieldName)
        {
            var type = obj.GetType();
            var fi = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // When the field is missing, the null is cast to T. That gives null for a reference or
            // nullable T, but throws NullReferenceException for a non-nullable value type such as
            // int.
            return (T)fi?.GetValue(obj);
        }

        public static void SetFieldValue(this object obj, string propertyName, object value)
        {
            var type = obj.GetType();
            var fi = type.GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // An unknown name leaves fi null, so the assignment is silently skipped.
            fi?.SetValue(obj, value);
        }

        public static object GetPropertyValue(this object obj, string propertyName, params object[] indices)
        {
            var type = obj.GetType();
            var pi = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // With no extra arguments indices is an empty array, which suits an ordinary property;
            // an indexer needs one value per index parameter.
            return pi?.GetValue(obj, indices);
        }

        public static T GetPropertyValue<T>(this object obj, string propertyName, params object[] indices)
        {
            var type = obj.GetType();
            var pi = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Follows the same cast rule as the generic field getter: a missing property combined
            // with a value-type T throws.
            return (T)pi?.GetValue(obj, indices);
        }

        public static void SetPropertyValue(this object obj, string propertyName, object value, params object[] indices)
        {
            var type = obj.GetType();
            // Tries the runtime type first and then each base type, so a setter that cannot be
            // reached through the derived type can still be used on the type that declares it.
            // Reaching past object without a match ends in the exception below.
            while (type != null)
            {
                var pi = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (pi != null && pi.CanWrite)
                {
                    pi.SetValue(obj, value, indices);
                    return;
                }
                type = type.BaseType;
            }
            throw new Exception(string.Format("No setter found for property {0}", propertyName));
        }

        public static T GetEventHandler<T>(this object obj, string eventName) 
        {
            var type = obj.GetType();
            var fi = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // For a field-like event the delegate is held in a field named like the event; an
            // unknown name throws NullReferenceException.
            return (T)fi.GetValue(obj);
        }

        public static object InvokeMethod(this object obj, string methodName, params object[] parameters)
        {
            // Looking a method up by name alone throws AmbiguousMatchException when overloads
            // share the name. Exceptions raised inside the invoked method arrive wrapped in
            // TargetInvocationException.
            var method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return method.Invoke(obj, parameters);
        }

        public static T InvokeMethod<T>(this object obj, string methodName, params object[] parameters)
        {
            var method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T) method.Invoke(obj, parameters);
        }
        #endregion

        #region Static

        /// <summary>
        /// The static flags omit FlattenHierarchy, so static members declared only on a base type
        /// are not found here.
        /// </summary>
        public static object GetStaticFieldValue(this Type t, string fieldName)
        {
            var fi = t.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return fi.GetValue(null);
        }

        public static T GetStaticFieldValue<T>(this Type t, string fieldName)
        {
            var fi = t.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return (T)fi.GetValue(null);
        }

        public static void SetStaticFieldValue(this Type t, string propertyName, object value)
        {
            var fi = t.GetField(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            fi.SetValue(null, value);
        }

        public static object GetStaticPropertyValue(this Type t, string propertyName, params object[] indices)
        {
            var pi = t.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return pi.GetValue(null, indices);
        }

        public static T GetStaticPropertyValue<T>(this Type t, string propertyName, params object[] indices)
        {
            var pi = t.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return (T)pi.GetValue(null, indices);
        }

        public static void SetStaticPropertyValue(this Type t, string propertyName, object value, params object[] indices)
        {
            var type = t;
            // The static lookup alone never sees a base type's properties, so this loop climbs
            // BaseType to reach a static property declared on an ancestor.
            while (type != null)
            {
                var pi = type.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (pi != null && pi.CanWrite)
                {
                    pi.SetValue(null, value, indices);
                    return;
                }
                type = type.BaseType;
            }
            throw new Exception(string.Format("No setter found for property {0}", propertyName));
        }

        public static T GetStaticEventHandler<T>(this Type t, string eventName)
        {
            var fi = t.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return (T)fi.GetValue(null);
        }

        public static object InvokeStaticMethod(this Type t, string methodName, params object[] parameters)
        {
            var method = t.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            // null is passed as the target because the method is static; parameters must match its
            // parameter list.
            return method.Invoke(null, parameters);
        }

        public static T InvokeStaticMethod<T>(this Type t, string methodName, params object[] parameters)
        {
            var method = t.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return (T) method.Invoke(null, parameters);
        }

        #endregion
    }
}
