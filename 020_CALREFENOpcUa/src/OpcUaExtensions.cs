/*
 * Translates between OPC UA framework enums and plain .NET values: an OpcUaProtocol to its URL
 * scheme string, a CLR type to an OpcDataType plus an array flag, and an OpcDataType plus an array
 * flag back to a CLR type. The two type conversions are meant to be used together. A type counts
 * as convertible when ToOpcDataType gives anything other than Variant. ToType returns object for
 * data types that have no CLR counterpart, and ToOpcDataType maps object back to Variant.
 */
using System;
using Opc.UaFx;

namespace CALREFEN.Opc.Ua
{
    public static class OpcUaExtensions
    {
        /// <summary>
        /// Converts a <see cref="OpcUaProtocol"/> value to its protocol string.
        /// </summary>
        /// <param name="protocol">A <see cref="OpcUaProtocol"/> instance.</param>
        /// <returns>The protocol as <see cref="string"/>.</returns>
        public static string ToProtocolString(this OpcUaProtocol protocol)
        {
            switch (protocol)
            {
                case OpcUaProtocol.Http:
                    return "http";
                case OpcUaProtocol.Https:
                    return "https";
                case OpcUaProtocol.NetPipe:
                    return "net.pipe";
                case OpcUaProtocol.OpcTcp:
                    return "opc.tcp";
                // Any value not listed, including an undefined integer cast to OpcUaProtocol,
                // gives an empty string instead of throwing.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts a <see cref="Type"/> value to the corresponding <see cref="OpcDataType"/> instance.
        /// </summary>
        /// <param name="type">A <see cref="Type"/> value.</param>
        /// <param name="isArray">A value indicating if the type is a one-dimensional array of a supported type.</param>
        /// <returns>The corresponding <see cref="OpcDataType"/> instance.</returns>
        public static OpcDataType ToOpcDataType(this Type type, out bool isArray)
        {
            // Computed before the type checks so that every matched branch returns it unchanged. A
            // one-dimensional array such as int[] gives true, while a scalar, a null type or a
            // multi-dimensional array gives false. Jagged arrays such as int[][] are also rank 1,
            // so they start as true.
            isArray = type != null && type.IsArray && type.GetArrayRank() == 1;
            // Each check accepts both the scalar type and its one-dimensional array, so the result
            // names the element type and isArray carries the shape. This is why byte[] maps to
            // Byte rather than ByteString.
            if (type == typeof(bool) || type == typeof(bool[]))
            {
                return OpcDataType.Boolean;
            }
            if (type == typeof(DateTime) || type == typeof(DateTime[]))
            {
                return OpcDataType.DateTime;
            }
            if (type == typeof(Guid) || type == typeof(Guid[]))
            {
                return OpcDataType.Guid;
            }
            if (type == typeof(string) || type == typeof(string[]))
            {
                return OpcDataType.String;
            }
            if (type == typeof(sbyte) || type == typeof(sbyte[]))
            {
                return OpcDataType.SByte;
            }
            if (type == typeof(short) || type == typeof(short[]))
            {
                return OpcDataType.Int16;
            }
            if (type == typeof(int) || type == typeof(int[]))
            {
                return OpcDataType.Int32;
            }
            if (type == typeof(long) || type == typeof(long[]))
            {
                return OpcDataType.Int64;
            }
            if (type == typeof(byte) || type == typeof(byte[]))
            {
                return OpcDataType.Byte;
            }
            if (type == typeof(ushort) || type == typeof(ushort[]))
            {
                return OpcDataType.UInt16;
            }
            if (type == typeof(uint) || type == typeof(uint[]))
            {
                return OpcDataType.UInt32;
            }
            if (type == typeof(ulong) || type == typeof(ulong[]))
            {
                return OpcDataType.UInt64;
            }
            if (type == typeof(float) || type == typeof(float[]))
            {
                return OpcDataType.Float;
            }
            if (type == typeof(double) || type == typeof(double[]))
            {
                return OpcDataType.Double;
            }
            // decimal has no dedicated OPC UA type in this mapping, so it is mapped to the generic
            // Number type.
            if (type == typeof(decimal) || type == typeof(decimal[]))
            {
                return OpcDataType.Number;
            }
            // Reached for a null type, unsupported scalars such as char, multi-dimensional arrays
            // such as int[,], and arrays of unsupported elements such as object[] or int[][]. The
            // array flag is cleared here, so Variant is never reported as an array.
            isArray = false;
            return OpcDataType.Variant;
        }

        /// <summary>
        /// Converts a <see cref="OpcDataType"/> value and determines if it is a array to the corresponding <see cref="Type"/> instance.
        /// </summary>
        /// <param name="type">A <see cref="OpcDataType"/> value.</param>
        /// <param name="isArray">A value indicating if the result is a array.</param>
        /// <returns>The corresponding <see cref="Type"/> instance.</returns>
        public static Type ToType(this OpcDataType type, bool isArray)
        {
            // Only types with a direct CLR counterpart honour isArray. Structured types return
            // object whatever isArray says, so an array of NodeId comes back as object, not
            // object[].
            switch (type)
            {
                case OpcDataType.Boolean:
                    return isArray ? typeof(bool[]) : typeof(bool);
                case OpcDataType.Byte:
                    return isArray ? typeof(byte[]) : typeof(byte);
                case OpcDataType.ByteString:
                    return typeof(object);
                case OpcDataType.DateTime:
                    return isArray ? typeof(DateTime[]) : typeof(DateTime);
                case OpcDataType.DiagnosticInfo:
                    return typeof(object);
                case OpcDataType.Double:
                    return isArray ? typeof(double[]) : typeof(double);
                case OpcDataType.Enumeration:
                    return typeof(object);
                case OpcDataType.ExpandedNodeId:
                    return typeof(object);
                case OpcDataType.ExtensionObject:
                    return typeof(object);
                case OpcDataType.Float:
                    return isArray ? typeof(float[]) : typeof(float);
                case OpcDataType.Guid:
                    return isArray ? typeof(Guid[]) : typeof(Guid);
                case OpcDataType.Int16:
                    return isArray ? typeof(short[]) : typeof(short);
                case OpcDataType.Int32:
                    return isArray ? typeof(int[]) : typeof(int);
                case OpcDataType.Int64:
                    return isArray ? typeof(long[]) : typeof(long);
                // The abstract Integer type falls back to int, as Number does below, and UInteger
                // falls back to uint.
                case OpcDataType.Integer:
                    return isArray ? typeof(int[]) : typeof(int);
                // LocalizedText and QualifiedName both map to string, or to string[] when isArray
                // is set.
                case OpcDataType.LocalizedText:
                    return isArray ? typeof(string[]) : typeof(string);
                case OpcDataType.NodeId:
                    return typeof(object);
                // Null is the only case that returns null instead of a Type, so callers that
                // dereference the result must handle it.
                case OpcDataType.Null:
                    return null;
                case OpcDataType.Number:
                    return isArray ? typeof(int[]) : typeof(int);
                case OpcDataType.QualifiedName:
                    return isArray ? typeof(string[]) : typeof(string);
                case OpcDataType.StatusCode:
                    return typeof(object);
                case OpcDataType.SByte:
                    return isArray ? typeof(sbyte[]) : typeof(sbyte);
                case OpcDataType.String:
                    return isArray ? typeof(string[]) : typeof(string);
                case OpcDataType.UInt16:
                    return isArray ? typeof(ushort[]) : typeof(ushort);
                case OpcDataType.UInt32:
                    return isArray ? typeof(uint[]) : typeof(uint);
                case OpcDataType.UInt64:
                    return isArray ? typeof(ulong[]) : typeof(ulong);
                case OpcDataType.UInteger:
                    return isArray ? typeof(uint[]) : typeof(uint);
                case OpcDataType.DataValue:
                    return typeof(object);
                case OpcDataType.Variant:
                    return typeof(object);
                case OpcDataType.XmlElement:
                    return typeof(object);
                // Catches any OpcDataType value that is not listed above, including undefined
                // values.
                default:
                    return typeof(object);
            }
        }
    }
}
