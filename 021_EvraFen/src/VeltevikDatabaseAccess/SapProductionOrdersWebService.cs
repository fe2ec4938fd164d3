/*
 * Fetches SAP production orders, each with its order number, material, material short text and
 * status, through the shared web service loader.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace EvraFen.VeltevikDatabaseAccess
{
    public class SapProductionOrdersWebService : VeltevikDatabaseWebServiceBase
    {
        public List<SapProductionOrder> LoadData()
        {
            return LoadData<SapProductionOrder>("VELTEVIK_SAP_ProductionOrders",
                new List<string>
                {
                    "Auftrag", 
					"Material", 
					"Materialkurztext", 
					"Status"
                });
        }
    }

    public class SapProductionOrder
    {
        public string Auftrag { get; set; }
        public string Material { get; set; }
        public string Materialkurztext { get; set; }
        public string Status { get; set; }

        public override string ToString()
        {
            // Order 100, material M1, text Bolt and status REL give "[100] M1 Bolt (REL)". A null
            // field appears as empty text.
            return $"[{Auftrag}] {Material} {Materialkurztext} ({Status})";
        }
    }
}
