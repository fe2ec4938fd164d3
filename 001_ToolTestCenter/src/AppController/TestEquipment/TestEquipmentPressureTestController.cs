/*
 * Registers a test-equipment component whose only content is a link to a collection of Modbus
 * connection objects, named NumericalInputChannels. Its init and de-init hooks do nothing and
 * post-init returns true, so the class adds no behaviour of its own.
 */
using CALREFEN.Composables;
using Tool.TestCenter.AppController.Composable.Ateq;

namespace Tool.TestCenter.AppController.TestEquipment
{
	[ComposableType(ComposableKind.TestEquipment, 
                    "Pressure Test Equipment", 
                    description: "Pressure Test Equipment")]
	public class TestEquipmentPressureTestController : InitializableComposableBase, ITestEquipmentPressureTestController
	{
		[ComposableLink(ComposableKind.Interface,
			new string[] { "AteqModbus RS232" }, 
			5, 1, 1)]
		public IComposableCollection<AteqModbusConnection> NumericalInputChannels { get; set; }

		public TestEquipmentPressureTestController()
		{
		}

		public override void PreSubcomponentsInit()
		{
		}

		public override bool PostSubcomponentsInit()
		{
			return true;
		}

		public override void PreSubcomponentsDeInit()
		{
		}
	}
}
