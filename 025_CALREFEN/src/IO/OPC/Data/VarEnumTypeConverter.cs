/*
 * Maps COM VARIANT type codes to .NET types and back for booleans, strings, variants, signed and
 * unsigned integers of 8 to 64 bits, float, double, decimal and dates, each also as a
 * one-dimensional array. The two directions are not exact inverses. TimeSpan goes out as VT_DATE
 * and comes back as DateTime, and VT_EMPTY becomes typeof(void) while void itself is rejected.
 * Unknown codes yield typeof(void), but unknown types throw.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.IO.OPC.Data
{
    public static class VarEnumTypeConverter
    {
        /// <summary>
        /// Never throws; any code without a mapping returns typeof(void), the same result as
        /// VT_EMPTY, so callers cannot tell the two apart.
        /// </summary>
        public static Type ConvertToSystemType(VarEnum varEnum)
        {
            // Only the VT_ARRAY flag is stripped: VT_ARRAY | VT_I4 becomes VT_I4 and yields int[],
            // while a code carrying another flag, such as VT_BYREF | VT_I4, matches no case and
            // yields typeof(void).
            if ((varEnum & VarEnum.VT_ARRAY) != 0) // look for an array type
            {
                varEnum &= ~VarEnum.VT_ARRAY;
                switch (varEnum)
                {
                    // Element codes mirror the scalar switch below, with each result wrapped as an
                    // array type.
                    case VarEnum.VT_BOOL:
                        return typeof(bool[]);
                    case VarEnum.VT_BSTR:
                        return typeof(string[]);
                    case VarEnum.VT_VARIANT:
                        return typeof(object[]);
                    case VarEnum.VT_I1:
                        return typeof(sbyte[]);
                    case VarEnum.VT_UI1:
                        return typeof(byte[]);
                    case VarEnum.VT_I2:
                        return typeof(short[]);
                    case VarEnum.VT_UI2:
                        return typeof(ushort[]);
                    case VarEnum.VT_I4:
                        return typeof(int[]);
                    case VarEnum.VT_UI4:
                        return typeof(uint[]);
                    case VarEnum.VT_I8:
                        return typeof(long[]);
                    case VarEnum.VT_UI8:
                        return typeof(ulong[]);
                    case VarEnum.VT_R4:
                        return typeof(float[]);
                    case VarEnum.VT_R8:
                        return typeof(double[]);
                    case VarEnum.VT_DECIMAL:
                        return typeof(decimal[]);
                    case VarEnum.VT_DATE:
                        return typeof(DateTime[]);
                    // An array of VT_EMPTY or of an unmapped element type is reported as
                    // typeof(void), not as an array type.
                    default:
                        return typeof(void);
                }
            }

            switch (varEnum)
            {
                case VarEnum.VT_EMPTY:
                    return typeof(void);
                case VarEnum.VT_BOOL:
                    return typeof(bool);
                case VarEnum.VT_BSTR:
                    return typeof(string);
                case VarEnum.VT_VARIANT:
                    return typeof(object);
                case VarEnum.VT_I1:
                    return typeof(sbyte);
                case VarEnum.VT_UI1:
                    return typeof(byte);
                case VarEnum.VT_I2:
                    return typeof(short);
                case VarEnum.VT_UI2:
                    return typeof(ushort);
                case VarEnum.VT_I4:
                    return typeof(int);
                case VarEnum.VT_UI4:
                    return typeof(uint);
                case VarEnum.VT_I8:
                    return typeof(long);
                case VarEnum.VT_UI8:
                    return typeof(ulong);
                case VarEnum.VT_R4:
                    return typeof(float);
                case VarEnum.VT_R8:
                    return typeof(double);
                case VarEnum.VT_DECIMAL:
                    return typeof(decimal);
                case VarEnum.VT_DATE:
                    return typeof(DateTime);
            }
            // Reached for VT_NULL, VT_ERROR and every other unmapped code.
            return typeof(void);
        }

        /// <summary>
        /// Uses exact type equality, so int?, enums, char and multidimensional arrays such as
        /// int[,] all throw ArgumentException; null maps to VT_EMPTY.
        /// </summary>
        public static VarEnum ConvertToVarType(Type type)
        {
            if (type == null)
            {
                return VarEnum.VT_EMPTY;
            }

            if (type == typeof(bool))
            {
                return VarEnum.VT_BOOL;
            }
            if (type == typeof(string))
            {
                return VarEnum.VT_BSTR;
            }

            // Only typeof(object) itself maps to VT_VARIANT; other reference types are not treated
            // as variants.
            if (type == typeof(object))
            {
                return VarEnum.VT_VARIANT;
            }

            if (type == typeof(sbyte))
            {
                return VarEnum.VT_I1;
            }

            if (type == typeof(byte))
            {
                return VarEnum.VT_UI1;
            }

            if (type == typeof(short))
            {
                return VarEnum.VT_I2;
            }

            if (type == typeof(ushort))
            {
                return VarEnum.VT_UI2;
            }

            // Integer types map by width and sign: int, 32-bit signed, is VT_I4 and uint is
            // VT_UI4.
            if (type == typeof(int))
            {
                return VarEnum.VT_I4;
            }

            if (type == typeof(uint))
            {
                return VarEnum.VT_UI4;
            }

            if (type == typeof(long))
            {
                return VarEnum.VT_I8;
            }

            if (type == typeof(ulong))
            {
                return VarEnum.VT_UI8;
            }

            if (type == typeof(float))
            {
                return VarEnum.VT_R4;
            }

            if (type == typeof(double))
            {
                return VarEnum.VT_R8;
            }

            if (type == typeof(decimal))
            {
                return VarEnum.VT_DECIMAL;
            }

            if (type == typeof(DateTime))
            {
                return VarEnum.VT_DATE;
            }

            // DateTime and TimeSpan both request VT_DATE, so ConvertToSystemType turns a TimeSpan
            // request back into DateTime.
            if (type == typeof(TimeSpan))
            {
                return VarEnum.VT_DATE;
            }

            // Array types combine VT_ARRAY with the element code, the inverse of the flag
            // stripping in ConvertToSystemType: int[] gives VT_ARRAY | VT_I4.
            if (type == typeof(bool[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_BOOL;
            }
            if (type == typeof(string[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_BSTR;
            }

            if (type == typeof(object[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_VARIANT;
            }

            if (type == typeof(sbyte[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_I1;
            }

            if (type == typeof(byte[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_UI1;
            }

            if (type == typeof(short[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_I2;
            }

            if (type == typeof(ushort[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_UI2;
            }

            if (type == typeof(int[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_I4;
            }

            if (type == typeof(uint[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_UI4;
            }

            if (type == typeof(long[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_I8;
            }

            if (type == typeof(ulong[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_UI8;
            }

            if (type == typeof(float[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_R4;
            }

            if (type == typeof(double[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_R8;
            }

            if (type == typeof(decimal[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_DECIMAL;
            }

            // DateTime arrays are requested as VT_DATE elements, the same as a single DateTime.
            // ConvertToSystemType maps this array type back to DateTime[].
            if (type == typeof(DateTime[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_DATE;
            }

            // TimeSpan[] shares VT_ARRAY | VT_DATE with DateTime[] and comes back as DateTime[].
            if (type == typeof(TimeSpan[]))
            {
                return VarEnum.VT_ARRAY | VarEnum.VT_DATE;
            }

            // typeof(void), char, enums, nullable types and every other unlisted type end here.
            throw new ArgumentException($"There is no corresponding VarEnum to type {type}.");
        }
    }
}
