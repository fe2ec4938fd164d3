/*
 * Holds one production-data record as read from a CSV file: raw string columns, a material number
 * and date derived from them, and a dictionary of the remaining columns.
 */
using System;
using System.Collections.Generic;

using EvraFen.Data;

namespace EvraFen.QualityData.MmsMcsProdData
{
    public class ProdFileData
    {
        #region public properties

        public string QuerschnittswandlerNr { get; set; }
        public string GesamtStatus { get; set; }
        public string SerialNr { get; set; }
        public string GitterNr { get; set; }
        public string DetektorNr { get; set; }
        /// <summary>
        /// Recomputed from MaterialNrUnformatiert on every read by
        /// DeviceData.GetMaterialNumberFromString.
        /// </summary>
        public string MaterialNr { get { return DeviceData.GetMaterialNumberFromString(MaterialNrUnformatiert); } }
        public string MaterialNrUnformatiert { get; set; }
        public string MaterialNrGruppe { get; set; }
        public string Nutzer { get; set; }
        public DateTime? Datum
        {
            get
            {
                // Parsed with the current culture on every read; a null or unparsable DatumString
                // gives null.
                return DateTime.TryParse(DatumString, out DateTime d) ? new DateTime?(d) : null;
            }
        }

        public string DatumString { get; set; }

        public string Rechner { get; set; }

        public string Konfigurationsdatei { get; set; }

        public Dictionary<string, string> Values { get; set; }

        #endregion public properties

        public string GetProperty(string propertyName)
        {
            // Returns null when Values is null, when the key is absent, or when the stored value
            // itself is null.
            if (Values != null) { return Values.ContainsKey(propertyName) ? Values[propertyName] : null; }
            return null;
        }

        /// <summary>
        /// Pruefvorgang is read through GetProperty, since it has no property of its own here.
        /// </summary>
        public override string ToString() { return MaterialNrUnformatiert + " - " + SerialNr + " - " + GetProperty("Pruefvorgang") + " - " + GesamtStatus + " - " + DatumString; }
    }
}
