using System;
using System.Reflection;

namespace CALREFEN.Common.Reflection
{
    /// <summary>
    ///     Helper functions for reflection
    /// </summary>
    public static class ReflectionHelper
    {
        #region Public Functions
        
        /// <summary>
        ///     Gets a specific field value of an object through reflection
        /// </summary>
        /// <param name="obj">Object to get value for</param>
        /// <param name="fieldName">Name of the field the get value for</param>
        /// <returns>Value of field</returns>
        public static object GetFieldValue(this object obj, string fieldName)
        {
            // Only fields declared on the runtime type are found. Private fields of base types are
            // not. A missing field makes GetField return null, and the call then throws
            // NullReferenceException.
            return obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        ///     Gets a specific field value of an object through reflection
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="obj">Object to get value for</param>
        /// <param name="fieldName">Name of the field the get value for</param>
        /// <returns>Value of field</returns>
        public static T GetFieldValue<T>(this object obj, string fieldName)
        {
            // If the field holds null and T is a value type, the cast throws.
            return (T)obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        ///     Sets a specific field value of an object through reflection
        /// </summary>
        /// <param name="obj">Object to set value for</param>
        /// <param name="propertyName">Name of the field the set value for</param>
        /// <param name="value">Value to set</param>
        public static void SetFieldValue(this object obj, string propertyName, object value)
        {
            // The parameter names a field, not a property. The value must be assignable to the
            // field type or SetValue throws.
            obj.GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(obj, value);
        }

        /// <summary>
        ///     Gets a specific property value of an object through reflection
        /// </summary>
        /// <param name="obj">Object to get value for</param>
        /// <param name="propertyName">Name of the property to get value for</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        /// <returns>Value of property</returns>
        public static object GetPropertyValue(this object obj, string propertyName, params object[] indices)
        {
            // Lookup is by name only. More than one property with that name, such as overloaded
            // indexers, throws AmbiguousMatchException.
            return obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj, indices);
        }

        /// <summary>
        ///     Gets a specific property value of an object through reflection
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="obj">Object to get value for</param>
        /// <param name="propertyName">Name of the property to get value for</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        /// <returns>Value of property</returns>
        public static T GetPropertyValue<T>(this object obj, string propertyName, params object[] indices)
        {
            return (T)obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj, indices);
        }

        /// <summary>
        ///     Sets a specific property value of an object through reflection
        /// </summary>
        /// <param name="obj">Object to get value for</param>
        /// <param name="propertyName">Name of the property to set value for</param>
        /// <param name="value">Value to set</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        public static void SetPropertyValue(this object obj, string propertyName, object value, params object[] indices)
        {
            // The loop walks up the base types because a private setter declared on a base class
            // is not visible from the derived type.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo propertyInfo = t.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Read-only properties are skipped, and the search continues into base types.
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(obj, value, indices);
                    return;
                }
            }
            // This is reached when no type in the chain has a writable property with that name.
            throw new Exception(string.Format("No setter found for property {0}", propertyName));
        }

        /// <summary>
        ///     Gets a specific event handler/delegate of an object through reflection
        /// </summary>
        /// <typeparam name="T">Event handler/delegate type</typeparam>
        /// <param name="obj">Object to get field value for</param>
        /// <param name="eventName">Name of the event handler/delegate to get value for</param>
        /// <returns>Value of event handler/delegate</returns>
        public static T GetEventHandler<T>(this object obj, string eventName)
        {
            // This reads the compiler-generated backing field of a field-like event. The event
            // name is used as the field name, and the result is null when no handler is attached.
            return (T)obj.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        ///     Invokes a method of an object through reflection
        /// </summary>
        /// <param name="obj">Object to invoke method for</param>
        /// <param name="methodName">Name of method to invoke</param>
        /// <param name="parameters">Optional array of parameters</param>
        /// <returns>Return value of the method</returns>
        public static object InvokeMethod(this object obj, string methodName, params object[] parameters)
        {
            // Overloads with this name throw AmbiguousMatchException. Parameters must match the
            // method's count and types exactly.
            return obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(obj, parameters);
        }

        /// <summary>
        ///     Invokes a method of an object through reflection
        /// </summary>
        /// <param name="obj">Object to invoke method for</param>
        /// <param name="methodName">Name of method to invoke</param>
        /// <param name="parameters">Optional array of parameters</param>
        /// <typeparam name="T">Type of return value</typeparam>
        /// <returns>Return value of the method</returns>
        public static T InvokeMethod<T>(this object obj, string methodName, params object[] parameters)
        {
            return (T)obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(obj, parameters);
        }

        /// <summary>
        ///     Gets a specific static field value of an object through reflection
        /// </summary>
        /// <param name="t">Type to get value for</param>
        /// <param name="fieldName">Name of the field the get value for</param>
        /// <returns>Value of field</returns>
        public static object GetStaticFieldValue(this Type t, string fieldName)
        {
            // Static lookup on the given type only. Static members of base types are not included
            // without FlattenHierarchy.
            return t.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        ///     Gets a specific static field value of an object through reflection
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="t">Type to get value for</param>
        /// <param name="fieldName">Name of the field the get value for</param>
        /// <returns>Value of field</returns>
        public static T GetStaticFieldValue<T>(this Type t, string fieldName)
        {
            return (T)t.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        ///     Sets a specific static field value of an object through reflection
        /// </summary>
        /// <param name="t">Type to set value for</param>
        /// <param name="propertyName">Name of the field the set value for</param>
        /// <param name="value">Value to set</param>
        public static void SetStaticFieldValue(this Type t, string propertyName, object value)
        {
            // The parameter names a field. The value must be assignable to the field type.
            t.GetField(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>
        ///     Gets a specific static property value of an object through reflection
        /// </summary>
        /// <param name="t">Type to get value for</param>
        /// <param name="propertyName">Name of the property to get value for</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        /// <returns>Value of property</returns>
        public static object GetStaticPropertyValue(this Type t, string propertyName, params object[] indices)
        {
            return t.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null, indices);
        }

        /// <summary>
        ///     Gets a specific static property value of an object through reflection
        /// </summary>
        /// <typeparam name="T">Type of value to return</typeparam>
        /// <param name="t">Type to get value for</param>
        /// <param name="propertyName">Name of the property to get value for</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        /// <returns>Value of property</returns>
        public static T GetStaticPropertyValue<T>(this Type t, string propertyName, params object[] indices)
        {
            return (T)t.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null, indices);
        }

        /// <summary>
        ///     Sets a specific static property value of an object through reflection
        /// </summary>
        /// <param name="t">Type to get value for</param>
        /// <param name="propertyName">Name of the property to set value for</param>
        /// <param name="value">Value to set</param>
        /// <param name="indices">Optional index values for indexed properties. The indexes of indexed properties are zero-based. 
        ///                       This value should be null for non-indexed properties.</param>
        public static void SetStaticPropertyValue(this Type t, string propertyName, object value, params object[] indices)
        {
            // The loop walks up the base types because static properties of a base type are not
            // found from a derived type.
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo propertyInfo = t.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(null, value, indices);
                    return;
                }
            }
            // This is reached when no type in the chain has a writable static property with that
            // name.
            throw new Exception(string.Format("No setter found for property {0}", propertyName));
        }

        /// <summary>
        ///     Gets a specific static event handler/delegate of an object through reflection
        /// </summary>
        /// <typeparam name="T">Event handler/delegate type</typeparam>
        /// <param name="t">Type to get field value for</param>
        /// <param name="eventName">Name of the event handler/delegate to get value for</param>
        /// <returns>Value of event handler/delegate</returns>
        public static T GetStaticEventHandler<T>(this Type t, string eventName)
        {
            // The result is null when no handler is attached to the static event.
            return (T)t.GetField(eventName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        ///     Invokes a static method of a type through reflection
        /// </summary>
        /// <param name="t">Type to invoke method for</param>
        /// <param name="methodName">Name of method to invoke</param>
        /// <param name="parameters">Optional array of parameters</param>
        /// <returns>Return value of the method</returns>
        public static object InvokeStaticMethod(this Type t, string methodName, params object[] parameters)
        {
            // Overloads throw AmbiguousMatchException, as in InvokeMethod.
            return t.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, parameters);
        }

        /// <summary>
        ///     Invokes a static method of a type through reflection
        /// </summary>
        /// <param name="t">Type to invoke method for</param>
        /// <param name="methodName">Name of method to invoke</param>
        /// <param name="parameters">Optional array of parameters</param>
        /// <typeparam name="T">Type of return value</typeparam>
        /// <returns>Return value of the method</returns>
        public static T InvokeStaticMethod<T>(this Type t, string methodName, params object[] parameters)
        {
            return (T)t.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, parameters);
        }

        #endregion Public Functions
    }
}
