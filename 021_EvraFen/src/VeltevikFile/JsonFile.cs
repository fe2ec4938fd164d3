/*
 * Writes a Table as a JSON array with one object per row. Property names come from the header cell
 * at the same column index, and values are serialized with Newtonsoft.Json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using EvraFen.Data;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikFile
{
    public class JsonFile : VeltevikFileBase
    {
        public JsonFile() : this(null, new Table())
        {
        }

        public JsonFile(string filePath) : this(filePath, new Table())
        {
        }

        public JsonFile(string filePath, Table content)
        {
            FilePath = filePath;
            Content = content;
        }

        protected override DataMatrix LoadDataMatrixFromFile()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the same text as CreateFile and returns it as a stream positioned at 0.
        /// </summary>
        public static MemoryStream CreateStream(Table table)
        {
            // Encodes as UTF-8 so that non-ASCII characters are preserved.
            return new MemoryStream(Encoding.UTF8.GetBytes(CreateJsonString(table)));
        }

        public static void CreateFile(string fileName, Table table)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

            // WriteAllText without an encoding writes UTF-8.
            File.WriteAllText(fileName, CreateJsonString(table));
        }

        /// <summary>
        /// Requires a Header with at least as many cells as the widest row, because each value
        /// looks up its name there by index. For a header of Name and Age and a row of "x" and 3,
        /// the output is [{"Name":"x","Age":3}], and an empty table gives [].
        /// </summary>
        public static string CreateJsonString(Table table)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));

            var builder = new StringBuilder();
            builder.Append("[");
            for (int rowIndex = 0; rowIndex < table.Count; rowIndex++)
            {
                // Commas go only between objects, so no trailing comma is written.
                if (rowIndex > 0) builder.Append(",");
                builder.Append("{");
                var row = table[rowIndex];
                for (int colIndex = 0; colIndex < row.Count; colIndex++)
                {
                    if (colIndex > 0) builder.Append(",");
                    // The header text is inserted between quotes as written, while the value goes
                    // through SerializeObject, so strings are quoted and null becomes null.
                    builder.Append("\"" + table.Header[colIndex].StringValue + "\":" + JsonConvert.SerializeObject(row[colIndex].Value));
                }
                builder.Append("}");
            }

            builder.Append("]");

            return builder.ToString();
        }

    }
}
