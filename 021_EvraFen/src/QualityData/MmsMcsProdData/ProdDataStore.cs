/*
 * Flattens one parsed production-data record into named fields. Fixed columns are copied from
 * ProdFileData. Each free key/value pair is either routed to a matching property by exact key or
 * kept in ProdValues. Every string passes through ConvertToNullIfEmpty, so blank input is stored
 * as null rather than as empty text.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.QualityData.MmsMcsProdData
{
    public class ProdDataStore
    {
        #region public properties

        public string MaterialNumber { get; set; }
        public string MaterialNumberUnformatted { get; set; }
        public string MaterialNumberGroup { get; set; }
        public string SerialNumber { get; set; }
        public string GratingNumber { get; set; }
        public string DetectorNumber { get; set; }
        public string FiberNumber { get; set; }
        public string CassetteNumber { get; set; }
        public string BoxNumber { get; set; }
        public string ElectronicBoardNumber { get; set; }
        public string SlotNumber { get; set; }
        public string TestStep { get; set; }
        public string ConfigurationFile { get; set; }
        public string TestRecordStatus { get; set; }
        public DateTime? Date { get; set; }
        public string DateString { get; set; }
        public string Operator { get; set; }
        public string Computer { get; set; }
        public string Workplace { get; set; }
        public string SpecialApproval { get; set; }
        public string Order { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Collects each pair whose key is not one of the recognised names, in the dictionary's
        /// enumeration order; it starts empty, so a store built by either constructor can be added
        /// to at once.
        /// </summary>
        public List<ProdValue> ProdValues { get; set; } = new List<ProdValue>();

        #endregion public properties

        #region c'tor

        /// <summary>
        /// Leaves every field null and ProdValues empty, for callers that fill the store
        /// themselves.
        /// </summary>
        public ProdDataStore() { }
        /// <summary>
        /// Requires data and data.Values to be non-null; a null Values makes the loop below throw
        /// NullReferenceException.
        /// </summary>
        public ProdDataStore(ProdFileData data)
        {
            // Takes the formatted number that ProdFileData derives from the raw MaterialNr column,
            // while the raw text goes to MaterialNumberUnformatted.
            MaterialNumber = ConvertToNullIfEmpty(data.MaterialNr);
            MaterialNumberUnformatted = ConvertToNullIfEmpty(data.MaterialNrUnformatiert);
            MaterialNumberGroup = ConvertToNullIfEmpty(data.MaterialNrGruppe);
            SerialNumber = ConvertToNullIfEmpty(data.SerialNr);
            // Already parsed by ProdFileData: null when DatumString is missing or not a date,
            // while DateString keeps the raw text.
            Date = data.Datum;
            DateString = ConvertToNullIfEmpty(data.DatumString);
            Operator = ConvertToNullIfEmpty(data.Nutzer);
            Computer = ConvertToNullIfEmpty(data.Rechner);
            Status = ConvertToNullIfEmpty(data.GesamtStatus);
            GratingNumber = ConvertToNullIfEmpty(data.GitterNr);
            DetectorNumber = ConvertToNullIfEmpty(data.DetektorNr);
            FiberNumber = ConvertToNullIfEmpty(data.QuerschnittswandlerNr);
            ConfigurationFile = ConvertToNullIfEmpty(data.Konfigurationsdatei);

            // From the Values
            foreach (var pair in data.Values)
            {
                string value = ConvertToNullIfEmpty(pair.Value);
                // Keys are compared exactly and case-sensitively, so "kommentar", or
                // "PruefsatzStatus" without the umlaut, falls through to ProdValues.
                switch (pair.Key)
                {
                    case "Pruefvorgang":
                        TestStep = value;
                        break;

                    case "Kommentar":
                        Comment = value;
                        break;
                    case "KassettenNr":
                        CassetteNumber = value;
                        break;
                    case "BoxNr":
                        BoxNumber = value;
                        break;
                    case "PrüfsatzStatus":
                        TestRecordStatus = value;
                        break;
                    case "ElektronikBoard":
                        ElectronicBoardNumber = value;
                        break;
                    case "Sonderfreigabe":
                        SpecialApproval = value;
                        break;
                    case "AuftragNr":
                        Order = value;
                        break;
                    case "Arbeitsplatz":
                        Workplace = value;
                        break;
                    case "SlotNr":
                        SlotNumber = value;
                        break;


                    // Unrecognised keys are kept with their nulled-if-blank value, so a blank
                    // column still appears as a ProdValue whose Value is null.
                    default:
                        ProdValues.Add(new ProdValue(pair.Key, value));
                        break;
                }
            }
        }

        #endregion c'tor

        #region private helper properties

        /// <summary>
        /// Whitespace-only text such as "  " becomes null; anything else is returned untrimmed, so
        /// " A " stays " A ".
        /// </summary>
        private static string ConvertToNullIfEmpty(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        #endregion private helper properties

        #region public helpers

        /// <summary>
        /// Null fields print as empty text, and Date is formatted with the current culture.
        /// </summary>
        public override string ToString() { return string.Format("{0} - {1} - {2} - {3} - {4}", MaterialNumber, SerialNumber, TestStep, Status, Date); }

        #endregion public helpers
    }
}
