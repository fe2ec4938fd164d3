using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for copying objects.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// A copy of the object and everything it references, made by writing and reading it with
        /// the data contract serializer (fields of [Serializable] types, data members of data contracts).
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            if (source == null)
            {
                return default(T);
            }
            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// The object written with the data contract serializer (fields of [Serializable] types), as bytes.
        /// </summary>
        public static byte[] ObjectToByteArray(this object source)
        {
            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The object of type T that ObjectToByteArray wrote into the bytes.
        /// </summary>
        public static T ByteArrayToObject<T>(this byte[] data)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream(data))
            {
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// A new array holding the same elements.
        /// </summary>
        public static T[] ShallowCopy<T>(this T[] source)
        {
            return (T[])source.Clone();
        }

        /// <summary>
        /// A new array holding the same elements as the list.
        /// </summary>
        public static T[] ShallowCopy<T>(this IReadOnlyList<T> source)
        {
            return source.ToArray();
        }

        /// <summary>
        /// Copies the value of every public readable property of the source to the property of the
        /// same name and a compatible type of the target. With skipReadOnly a target property
        /// without a public setter is skipped; without it its non-public setter is used too.
        /// </summary>
        public static void CopyPropertiesByReflectionTo(this object source, object target, bool skipReadOnly = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            CopyProperties(source, source.GetType(), target, skipReadOnly);
        }

        /// <summary>
        /// As <see cref="CopyPropertiesByReflectionTo(object, object, bool)"/>, but copies only the
        /// properties of type T (and its bases), not those a derived type of the source adds.
        /// </summary>
        public static void CopyPropertiesByReflectionTo<T>(this object source, object target, bool skipReadOnly = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            CopyProperties(source, typeof(T), target, skipReadOnly);
        }

        private static void CopyProperties(object source, Type sourceType, object target, bool skipReadOnly)
        {
            var sourceProperties = sourceType.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            foreach (var targetProperty in target.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                var setter = targetProperty.GetSetMethod(!skipReadOnly);
                if (setter == null)
                {
                    continue;
                }
                var sourceProperty = sourceProperties.FirstOrDefault(p => p.Name == targetProperty.Name && targetProperty.PropertyType.IsAssignableFrom(p.PropertyType));
                if (sourceProperty == null)
                {
                    continue;
                }
                setter.Invoke(target, new[] { sourceProperty.GetValue(source) });
            }
        }

        /// <summary>
        /// The default value of the type: the zero value of a value type, null for a reference type.
        /// </summary>
        public static object GetDefault(this Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
