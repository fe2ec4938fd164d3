/*
 * Writes values into worksheet cells starting at a given address. A spectrum goes into two
 * adjacent columns, a double array runs down a column or along a row, a single object goes into
 * one cell, and a timestamp is written as formatted text.
 */
using System;
using OfficeOpenXml;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;

namespace CALREFEN.Referencing.Export
{
    public static class ExcelWorksheetExtensions
    {
        internal static void Write(this ExcelWorksheet worksheet, ExcelCellAddress address, Spectrum spectrum)
        {
            worksheet.Write(address, spectrum.WavelengthArray.GetLine(0), vertically: true);
            worksheet.Write(address.AdvanceRight(), spectrum.GetLine(0), vertically: true);
        }

        internal static void Write(this ExcelWorksheet worksheet, ExcelCellAddress address, double[] values, bool vertically = true)
        {
            var cells = worksheet.Cells;

            if (vertically)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    cells[address.Row + i, address.Column].Value = values[i];
                }
            }
            else
            {
                for (var i = 0; i < values.Length; i++)
                {
                    cells[address.Row, address.Column + i].Value = values[i];
                }
            }
        }

        internal static void Write(this ExcelWorksheet worksheet, ExcelCellAddress address, object value)
        {
            worksheet.Cells[address.Row, address.Column].Value = value;
        }

        internal static void Write(this ExcelWorksheet worksheet, ExcelCellAddress address, DateTime value)
        {
            // Stored as text, not as a date value, in day.month.year/hour:minute:second order with
            // two-digit fields and a four-digit year.
            worksheet.Cells[address.Row, address.Column].Value = $"{value.Day:00}.{value.Month:00}.{value.Year:0000}/{value.Hour:00}:{value.Minute:00}:{value.Second:00}";
        }
    }
}
