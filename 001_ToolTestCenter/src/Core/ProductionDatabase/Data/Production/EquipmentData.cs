/*
 * Holds one equipment record, filled by Json.NET from the equipment download or rebuilt from a
 * backup sheet; ToString brackets every field and runs Herstellerteilnummer through
 * MaterialNumberModel.GetSpcNumberExcel first.
 */
using System;
using Tool.TestCenter.Core.MaterialNumber;

namespace Tool.TestCenter.Core.ProductionDatabase.Data.Production
{
    public class EquipmentData
    {
        public string Equipment { get; set; }
        public string Equipmentbezeichnung { get; set; }
        public string Herstellerteilnummer { get; set; }
        public DateTime? EquipmentGueltigbis { get; set; }
        public DateTime? WartungGueltigBis { get; set; }

        public override string ToString()
        {
            return $"[{Equipment}] [{Equipmentbezeichnung}] [{new MaterialNumberModel(Herstellerteilnummer).GetSpcNumberExcel()}] [{EquipmentGueltigbis}] [{WartungGueltigBis}]";
        }
    }
}
