/*
 * Reads delimited text into a DataMatrix one line per row, and writes a Table back out as
 * delimited text, using a tab as the default delimiter. Writing runs from Save through CreateFile
 * to CreateCsvString, which emits the header row, if present, before the data rows. Values are not
 * quoted; instead, any delimiter character inside a value is deleted, which keeps the column count
 * stable. The same delimiter property serves both loading and saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EvraFen.Data;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikFile
{
    public class CsvFile : VeltevikFileBase
    {
        private const char DefaultDelimiter = '\t';

        /// <summary>
        /// Both values stay unused until a subclass calls SetFixedEncodingForLoading; until then
        /// the reader detects the encoding itself.
        /// </summary>
        protected bool UseFixedEncodingForLoading { get; set; }
        protected Encoding FixedEncodingForLoading { get; set; } = Encoding.Default;
        public char Delimiter { get; set; } = DefaultDelimiter;

        /// <summary>
        /// Leaves the path null and starts with an empty table, so FilePath must be set before
        /// Save.
        /// </summary>
        public CsvFile() : this(null, new Table())
        {
        }

        public CsvFile(string filePath) : this (filePath, new Table())
        {
        }

        public CsvFile(string filePath, Table content)
        {
            FilePath = filePath;
            Content = content;
        }

        protected override DataMatrix LoadDataMatrixFromFile()
        {
            var dataMatrix = new DataMatrix();
            // The fixed encoding is used only when it was switched on; otherwise StreamReader's
            // default detection applies.
            using (var reader = UseFixedEncodingForLoading ? new StreamReader(FilePath, FixedEncodingForLoading) : new StreamReader(FilePath))
            {
                while (!reader.EndOfStream)
                {
                    // A plain split with no quote handling, so rows can differ in length and an
                    // empty line becomes one empty cell.
                    var splittedLine = reader.ReadLine().Split(Delimiter);
                    var row = new DataMatrixRow();
                    for (int i = 0; i < splittedLine.Length; i++)
                    {
                        row.Add(new DataMatrixCell(splittedLine[i]));
                    }

                    dataMatrix.Add(row);
                }
            }


            return dataMatrix;
        } 

        /// <summary>
        /// This must be called before loading, because the reader reads both values when it opens
        /// the file.
        /// </summary>
        protected void SetFixedEncodingForLoading(Encoding encoding)
        {
            UseFixedEncodingForLoading = true;
            FixedEncodingForLoading = encoding;
        }

        public virtual void Save()
        {
            // Writes the current Content with the current Delimiter to FilePath.
            CreateFile(FilePath, Content, Delimiter);
        }

        /// <summary>
        /// Encodes as UTF-8, as CreateFile does, so non-ASCII characters are preserved.
        /// </summary>
        public static MemoryStream CreateStream(Table table, char delimiter = DefaultDelimiter)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(CreateCsvString(table, delimiter)));
        }

        public static void CreateFile(string fileName, Table table, char delimiter = DefaultDelimiter)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

            // WriteAllText without an encoding writes UTF-8.
            File.WriteAllText(fileName, CreateCsvString(table, delimiter));
        }

        private static string CreateCsvString(Table table, char delimiter)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));

            var builder = new StringBuilder();
            // The header is optional; without one, only the data rows are written.
            if (table.Header != null)
                AppendRowToStringBuilder(table.Header, builder, delimiter);
            foreach (TableRow row in table)
                AppendRowToStringBuilder(row, builder, delimiter);
            return builder.ToString();
        }

        private static void AppendRowToStringBuilder(TableRow row, StringBuilder sb, char delimiter)
        {
            for (var index = 0; index < row.Count; ++index)
            {
                if (index > 0)
                    sb.Append(delimiter);
                var cell = row[index];
                string str;
                // DateTime values are formatted as date only when IsZeroTime holds, and as date
                // with seconds otherwise. All other values have the delimiter removed, so with a
                // tab delimiter "a\tb" is written as "ab", and a null StringValue writes an empty
                // field.
                if (cell.Value is DateTime)
                {
                    var dateTime = (DateTime)cell.Value;
                    str = dateTime.IsZeroTime() ? dateTime.FormatDate() : dateTime.FormatDateTimeWithSeconds();
                }
                else
                    str = cell.StringValue?.Replace(delimiter.ToString(), "");
                sb.Append(str);
            }

            // Every row ends with a newline, including the last one.
            sb.Append(Environment.NewLine);
        }
    }
}
