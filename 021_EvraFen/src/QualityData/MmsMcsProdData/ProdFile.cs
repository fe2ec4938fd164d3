/*
 * Reads production-data CSV files through the CsvFile base and turns each loaded record into a
 * ProdDataStore. All column mappings are registered in the constructor, so they are in place
 * before any load runs.
 */
#region using

using System.Collections.Generic;
using System.Linq;

using EvraFen.VeltevikFile;

#endregion using

namespace EvraFen.QualityData.MmsMcsProdData
{
    public class ProdFile : CsvFile
    {
        #region c'tor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProdFile" /> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public ProdFile(string filePath) : base(filePath)
        {
            // Points the base class's not-mapped setting at ProdFileData.Values, the dictionary
            // whose keys ProdDataStore later sorts into its own fields or into ProdValues.
            NotMappedPropertiesPropertyName = nameof(ProdFileData.Values);

            AddPropertyMapping("QuerschnittswandlerNr", nameof(ProdFileData.QuerschnittswandlerNr));
            AddPropertyMapping("GesamtStatus", nameof(ProdFileData.GesamtStatus));
            AddPropertyMapping("SerialNr", nameof(ProdFileData.SerialNr));
            AddPropertyMapping("GitterNr", nameof(ProdFileData.GitterNr));
            AddPropertyMapping("DetektorNr", nameof(ProdFileData.DetektorNr));
            // The MaterialNr column fills the raw property, because ProdFileData.MaterialNr is
            // computed from it and has no setter.
            AddPropertyMapping("MaterialNr", nameof(ProdFileData.MaterialNrUnformatiert));
            AddPropertyMapping("MaterialNrGruppe", nameof(ProdFileData.MaterialNrGruppe));
            AddPropertyMapping("Nutzer", nameof(ProdFileData.Nutzer));
            // Likewise the Datum column lands in DatumString, and Datum parses it on demand.
            AddPropertyMapping("Datum", nameof(ProdFileData.DatumString));
            AddPropertyMapping("Rechner", nameof(ProdFileData.Rechner));
            AddPropertyMapping("Konfigurationsdatei", nameof(ProdFileData.Konfigurationsdatei));
        }

        #endregion c'tor

        #region public methods

        /// <summary>
        ///     Loads the prod files from file.
        /// </summary>
        public List<ProdDataStore> LoadFromFile()
        {
            // Converts each loaded ProdFileData into a ProdDataStore, keeping the base loader's
            // order.
            return LoadFromFile<ProdFileData>().Select(d => new ProdDataStore(d)).ToList();
        }

        #endregion public methods
    }
}
