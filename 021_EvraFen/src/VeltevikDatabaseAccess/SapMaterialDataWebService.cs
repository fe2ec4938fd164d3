/*
 * Fetches SAP material records, each a material number and its short text, by naming the table and
 * the two columns for the shared web service loader.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikDatabaseAccess
{
    public class SapMaterialDataWebService : VeltevikDatabaseWebServiceBase
    {
        public List<SapMaterialData> LoadData()
        {
            return LoadData<SapMaterialData>("VELTEVIK_SAP_MaterialData",
                new List<string>
                {
					"Material", 
					"Materialkurztext"
                });
        }
    }

    public class SapMaterialData
    {
        public string Material { get; set; }
        public string Materialkurztext { get; set; }
        /// <summary>
        /// Joins the two fields with a space. Material A1 with text Bolt gives "A1 Bolt".
        /// </summary>
        public override string ToString()
        {
            return $"{Material} {Materialkurztext}";
        }

    }
}
