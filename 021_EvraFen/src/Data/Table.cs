/*
 * A list of rows with a separate header row, plus bulk HTML decoding and encoding of cell text.
 * The header row is not part of the list, so both loops skip it.
 */
using System.Collections.Generic;
using System.Net;

namespace EvraFen.Data {
    public class Table : List<TableRow> {
        public new TableRow Header { get; set; } = new TableRow();

        public void HtmlDecodeCells() {
            foreach ( TableRow row in this ) {
                foreach ( TableCell cell in row ) {
                    // Decoding touches only non-blank cells whose Value is a string, while
                    // encoding below touches any non-blank cell.
                    if ( !string.IsNullOrWhiteSpace( cell.StringValue ) && cell.Value is string ) {
                        cell.StringValue = WebUtility.HtmlDecode( cell.StringValue );
                    }
                }
            }
        }

        public void HtmlEncodeCells() {
            foreach ( TableRow row in this ) {
                foreach ( TableCell cell in row ) {
                    if ( !string.IsNullOrWhiteSpace( cell.StringValue ) ) {
                        cell.StringValue = WebUtility.HtmlEncode( cell.StringValue );
                    }
                }
            }
        }
    }
}
