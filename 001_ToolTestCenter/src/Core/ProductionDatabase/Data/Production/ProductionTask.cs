/*
 * Holds the four text fields of a production task; ToString shows Auftrag and Status in brackets,
 * for example "[100] [OK]".
 */
namespace Tool.TestCenter.Core.ProductionDatabase.Data.Production {
  public class ProductionTask   

  {

    public string Auftrag { get; set; }

    public string Material { get; set; }

    public string Materialkurztext { get; set; }

    public string Status { get; set; }

    public override string ToString() {
      return $"[{Auftrag}] [{Status}]";
    }
  }
}
