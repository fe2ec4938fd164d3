/*
 * Converts a telegram between byte orders in three steps: it marshals the telegram to its byte
 * image, reverses each numeric field in place, and marshals the bytes back into a new object.
 * SwapFields walks a type's fields by their marshalled offsets. SwapValue either reverses a
 * primitive or enum value or recurses into a nested layout type, so nested values are handled at
 * any depth. Swapping twice gives back the original byte order.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes
{
    /// <summary>
    /// Reverses the byte order of every numerical field of a marshalled telegram, for controllers
    /// that send big-endian telegrams. Text and single bytes stay as they are.
    /// </summary>
    internal static class TelegramByteOrder
    {
        public static T Swap<T>(T telegram) where T : class
        {
            var bytes = InteropUtility.StructureToByteArray(telegram);
            SwapFields(typeof(T), bytes, 0, bytes.Length);
            // Returns a new object, and the telegram passed in keeps its byte order.
            return InteropUtility.ByteArrayToStructure<T>(bytes);
        }

        private static void SwapFields(Type type, byte[] bytes, int offset, int size)
        {
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (var i = 0; i < fields.Length; i++)
            {
                var start = offset + (int)Marshal.OffsetOf(type, fields[i].Name);
                // A field spans from its offset to the next field's offset, or for the last field
                // to the end of the given span. With Pack = 1 no padding lies between fields.
                var end = i + 1 < fields.Length ? offset + (int)Marshal.OffsetOf(type, fields[i + 1].Name) : offset + size;
                var fieldType = fields[i].FieldType;
                // Fixed-length strings are text bytes and keep their order.
                if (fieldType == typeof(string))
                {
                    continue;
                }

                if (fieldType.IsArray)
                {
                    var count = fields[i].GetCustomAttribute<MarshalAsAttribute>().SizeConst;
                    // Example: an int array of 3 elements spans 12 bytes, so each element is 4
                    // bytes and is reversed on its own.
                    var elementSize = (end - start) / count;
                    for (var element = 0; element < count; element++)
                    {
                        SwapValue(fieldType.GetElementType(), bytes, start + element * elementSize, elementSize);
                    }
                }
                else
                {
                    SwapValue(fieldType, bytes, start, end - start);
                }
            }
        }

        private static void SwapValue(Type type, byte[] bytes, int offset, int size)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                // Reverses the whole value, which changes nothing for a 1-byte bool or byte.
                Array.Reverse(bytes, offset, size);
            }
            else
            {
                // A nested layout type is swapped field by field, with offsets relative to its own
                // start.
                SwapFields(type, bytes, offset, size);
            }
        }
    }
}
