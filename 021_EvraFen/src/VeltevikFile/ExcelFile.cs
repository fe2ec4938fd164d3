/*
 * Reads one worksheet of an Excel workbook through EPPlus into a DataMatrix of the cells'
 * displayed text, and builds workbooks from Tables with one sheet per dictionary entry. Both the
 * file and stream writers go through CreateExcelPackage, which checks each entry and lays it out
 * with AddExcelWorksheet. A sheet gets an optional header row, date number formats, an autofilter
 * and frozen panes when there is a header, and autofitted columns. The instance loader needs
 * SheetName whenever the workbook has more than one sheet, while the static loader falls back to
 * the first sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;
using System.Linq;
using EvraFen.Data;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikFile
{
    public class ExcelFile : VeltevikFileBase
    {
        /// <summary>
        /// When blank, the workbook must contain exactly one sheet for the instance loader to
        /// succeed.
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// Sets nothing, so FilePath, SheetName and Content must be assigned before use.
        /// </summary>
        public ExcelFile()
        {
        }

        public ExcelFile(string filePath) : this(filePath, null)
        {
        }

        public ExcelFile(string filePath, string sheetName) : this(filePath, sheetName, new Table())
        {
        }

        public ExcelFile(string filePath, string sheetName, Table content)
        {
            FilePath = filePath;
            SheetName = sheetName;
            Content = content;
        }

        protected override DataMatrix LoadDataMatrixFromFile()
        {
            if (!Exists) throw new FileNotFoundException("File '" + FilePath + "' not found");

            var dataMatrix = new DataMatrix();

            using (var excelPackage = new ExcelPackage(new FileInfo(FilePath)))
            {
                ExcelWorksheet worksheet;

                // Without a sheet name, more than one sheet throws, and a workbook with no sheets
                // leaves worksheet null for the check below.
                if (string.IsNullOrWhiteSpace(SheetName))
                {
                    if (excelPackage.Workbook.Worksheets.Count > 1) throw new ArgumentException("No sheet name specified and more than one sheet in Excel file '" + FilePath + "'.");
                    worksheet = excelPackage.Workbook.Worksheets.FirstOrDefault();
                }
                else worksheet = excelPackage.Workbook.Worksheets[SheetName];

                if (worksheet == null) throw new ArgumentException("The Excel file '" + FilePath + "' does not contain a sheet with name '" + SheetName + "'");

                // Only the used range is read, so the matrix starts at its first used cell: a
                // range of B3:D5 gives 3 rows of 3 cells.
                var start = worksheet.Dimension.Start;
                var end = worksheet.Dimension.End;
                for (int row = start.Row; row <= end.Row; row++)
                {
                    var dataMatrixRow = new DataMatrixRow();
                    for (int col = start.Column; col <= end.Column; col++)
                    {
                        // Text is the formatted display string, so numbers and dates arrive as
                        // they appear in Excel.
                        dataMatrixRow.Add(new DataMatrixCell(worksheet.Cells[row, col].Text));
                    }

                    dataMatrix.Add(dataMatrixRow);
                }
            }

            return dataMatrix;
        }

        /// <summary>
        /// Wraps the single sheet in a one-entry dictionary for the multi-sheet overload.
        /// </summary>
        public static MemoryStream CreateStream(string title, string sheetName, Table table)
            => CreateStream(title, new Dictionary<string, Table> {{sheetName, table}});

        public static MemoryStream CreateStream(string title, Dictionary<string, Table> data)
        {
            // The stream is not disposed here; the caller owns it.
            var stream = new MemoryStream();
            using (var excelPackage = CreateExcelPackage(title, data))
            {
                excelPackage.SaveAs(stream);
            }
            // Rewinds the stream after saving so the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }

        public static void CreateFile(string fileName, string title, string sheetName, Table table) 
            => CreateFile(fileName, title, new Dictionary<string, Table> {{sheetName, table}});

        public static void CreateFile(string fileName, string title, Dictionary<string, Table> data)
        {
            // The file name is checked before any package is built.
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

            using (var excelPackage = CreateExcelPackage(title, data))
            {
                excelPackage.SaveAs(new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Returns an undisposed package; both callers dispose it with using.
        /// </summary>
        private static ExcelPackage CreateExcelPackage(string title, Dictionary<string, Table> data)
        {
            var excelPackage = new ExcelPackage();

            excelPackage.Workbook.Properties.Title = title;
            // Company and author are fixed values, independent of any argument.
            excelPackage.Workbook.Properties.Company = "Northwind Analytics Ltd";
            excelPackage.Workbook.Properties.Author = "Northwind Analytics Ltd";
            // Created is local time, and Modified copies it so both match.
            excelPackage.Workbook.Properties.Created = DateTime.Now;
            excelPackage.Workbook.Properties.Modified = excelPackage.Workbook.Properties.Created;

            foreach (var keyValuePair in data)
            {
                var sheetName = keyValuePair.Key;
                var table = keyValuePair.Value;

                // These checks run once per entry, so an empty dictionary skips all of them,
                // including the title check.
                if (string.IsNullOrWhiteSpace(title)) throw new ArgumentNullException(nameof(title));
                if (string.IsNullOrWhiteSpace(sheetName)) throw new ArgumentNullException("data", "Sheet name must be set");
                if (table == null) throw new ArgumentNullException("data","Table must be set");

                AddExcelWorksheet(excelPackage, sheetName, table);
            }

            return excelPackage;
        }

        private static void AddExcelWorksheet(ExcelPackage excelPackage, string sheetName, Table table)
        {
            // Each dictionary key becomes the name of a new sheet.
            var worksheet = excelPackage.Workbook.Worksheets.Add(sheetName);

            // first insert the header if exists
            var rowOffset = 0;
            // colOffset stays 0, so data always starts in column A.
            var colOffset = 0;
            if (table.Header != null)
            {
                for (int headerIndex = 0; headerIndex < table.Header.Count; headerIndex++)
                {
                    // Excel indices start at 1, so header cell 0 goes to A1.
                    worksheet.Cells[1, headerIndex+1].Value = table.Header[headerIndex].Value;
                }
                // Shifts the data down one row so it sits below the header.
                rowOffset = 1;
            }
            // then copy the data: first dimension is the rows, second dimension the columns
            for (int rowIndex = 0; rowIndex < table.Count; rowIndex++)
            {
                // Rows may have different lengths. With a header, table row 0 column 0 lands in
                // A2; without a header, it lands in A1.
                for (int colIndex = 0; colIndex < table[rowIndex].Count; colIndex++)
                {
                    var cell = worksheet.Cells[rowIndex + rowOffset + 1, colIndex + colOffset + 1];
                    var tableCell = table[rowIndex][colIndex];
                    cell.Value = tableCell.Value;

                    // http://www.codeproject.com/Tips/548280/Working-with-Excel-package-setting-cell-format-wit
                    if (tableCell.Value is DateTime)
                    {
                        var dateTime = (DateTime) tableCell.Value;
                        // Values for which IsZeroTime holds get a date-only format, and all others
                        // also show the time to the second.
                        worksheet.Cells[rowIndex + rowOffset + 1, colIndex + colOffset + 1].Style.Numberformat.Format = dateTime.IsZeroTime() ? "dd.mm.yyyy" : "dd.mm.yyyy hh:mm:ss";
                    }
                }
            }
            if (table.Header != null)
            {
                // The autofilter covers the whole used range, header row included.
                if (worksheet.Cells.Any()) worksheet.Cells[worksheet.Dimension.Address].AutoFilter = true;

                // Freeze the panes (header and first column) to keep them always visible
                if (worksheet.Cells.Rows > 1 && worksheet.Cells.Columns > 1) worksheet.View.FreezePanes(2, 1);
            }

            // Autofit cell length
            var rowsToAutofit = (worksheet.Cells.Rows > 100) ? 100 : worksheet.Cells.Rows;
            // Column widths are fitted using at most the first 100 rows.
            worksheet.Cells[1, 1, rowsToAutofit, worksheet.Cells.Columns].AutoFitColumns();
        }

        /// <summary>
        /// Differs from the instance loader: without a sheet name it takes the first sheet even
        /// when there are several.
        /// </summary>
        public static DataMatrix LoadFromFile(string fileName, string sheetName = null)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));
            if (!File.Exists(fileName)) throw new FileNotFoundException("File '" + fileName + "' not found", fileName);

            var dataMatrix = new DataMatrix();

            using (var excelPackage = new ExcelPackage(new FileInfo(fileName)))
            {
                var worksheet = excelPackage.Workbook.Worksheets.FirstOrDefault();
                // A given name replaces the default; if that sheet is missing, worksheet becomes
                // null and the next line throws.
                if (!string.IsNullOrWhiteSpace(sheetName)) worksheet = excelPackage.Workbook.Worksheets[sheetName];
                if (worksheet == null) throw new ArgumentException("The Excel file '" + fileName + "' does not contain a sheet with name '" + sheetName + "'");

                // Reads the used range as displayed text, as the instance loader does.
                var start = worksheet.Dimension.Start;
                var end = worksheet.Dimension.End;
                for (int row = start.Row; row <= end.Row; row++)
                {
                    var dataMatrixRow = new DataMatrixRow();
                    for (int col = start.Column; col <= end.Column; col++)
                    {
                        dataMatrixRow.Add(new DataMatrixCell(worksheet.Cells[row, col].Text));
                    }

                    dataMatrix.Add(dataMatrixRow);
                }
            }

            return dataMatrix;
        }
    }
}
