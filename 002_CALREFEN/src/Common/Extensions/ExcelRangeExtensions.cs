using System;
using OfficeOpenXml;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for EPPlus cell ranges.
    /// </summary>
    public static class ExcelRangeExtensions
    {
        /// <summary>
        /// The cell's value converted to T; default(T) when the cell is empty or its value does not convert.
        /// </summary>
        public static T GetValueOrDefault<T>(this ExcelRange cell)
        {
            return cell.GetValueOrDefault<T>(out _);
        }

        /// <summary>
        /// The cell's value converted to T; isAvailable tells whether the cell held a value that converts,
        /// so an empty cell can be told apart from one holding the default value.
        /// </summary>
        public static T GetValueOrDefault<T>(this ExcelRange cell, out bool isAvailable)
        {
            isAvailable = false;
            if (cell?.Value == null || (cell.Value is string text && text.Length == 0))
            {
                return default(T);
            }

            try
            {
                T value = cell.GetValue<T>();
                isAvailable = true;
                return value;
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
