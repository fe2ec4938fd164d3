/*
 * Fetches SAP equipment base data through the shared web service loader. The loader names a table
 * and five columns, and the JSON rows become SapEquipmentBaseData objects.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikDatabaseAccess
{
    public class SapEquipmentBaseDataWebService : VeltevikDatabaseWebServiceBase
    {
        public List<SapEquipmentBaseData> LoadData()
        {
            // The requested column names equal the property names below, which lets JSON
            // deserialization fill each property.
            return LoadData<SapEquipmentBaseData>("VELTEVIK_SAP_EquipmentBaseData", 
                new List<string>
                {
					"Equipment", 
					"BezeichnungtechnischesObjekt", 
					"Herstellerteilnummer", 
					"Gueltigbis", 
					"KalibrierungGueltigBis",
                });
        }


    }

    public class SapEquipmentBaseData
    {
	    public string Equipment { get; set; }
	    public string BezeichnungtechnischesObjekt { get; set; }
	    public string Herstellerteilnummer { get; set; }
	    /// <summary>
	    /// Nullable, so a null date in the JSON yields null instead of an error.
	    /// </summary>
	    public DateTime? Gueltigbis { get; set; }
	    public DateTime? KalibrierungGueltigBis { get; set; }

        public override string ToString()
        {
            return $"[{Equipment}] {BezeichnungtechnischesObjekt}";
        }
    }
}
