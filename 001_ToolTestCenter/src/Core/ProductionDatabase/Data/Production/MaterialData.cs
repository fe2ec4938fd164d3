/*
 * Holds one material record from the material download or backup sheet; ToString brackets both
 * fields.
 */
namespace Tool.TestCenter.Core.ProductionDatabase.Data.Production
{
    public class MaterialData
    {
        public string Material { get; set; }
        public string Materialkurztext { get; set; }
        public override string ToString()
        {
            return $"[{Material}] [{Materialkurztext}]";
        }
    }
}
