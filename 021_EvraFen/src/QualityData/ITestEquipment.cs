/*
 * Settable identity of one piece of test equipment: its name, type number and ident number.
 */
namespace EvraFen.QualityData
{
	public interface ITestEquipment
	{
		string Identifier { get; set; }

		string EquipmentName { get; set; }

		string EquipmentTypeNumber { get; set; }

		string EquipmentIdentNumber { get; set; }
	}
}
