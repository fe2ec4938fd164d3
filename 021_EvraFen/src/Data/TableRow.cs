/*
 * A table row stored as a list of cells, with constructors and helpers that wrap each given string
 * in a new TableCell.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvraFen.Data {
    public class TableRow : List<TableCell> {
        public TableRow() { }

        public TableRow(string value) {
            base.Add( new TableCell( value ) );
        }

        /// <summary>
        /// Each element goes through Add(string); a null array throws when it is enumerated.
        /// </summary>
        public TableRow(string[] values) {
            foreach ( string value in values ) { Add( value ); }
        }

        public void Add(string value) {
            base.Add( new TableCell( value ) );
        }

        public void AddRange(IEnumerable<string> list) {
            foreach ( string item in list ) {
                base.Add( new TableCell( item ) );
            }
        }
    }
}
