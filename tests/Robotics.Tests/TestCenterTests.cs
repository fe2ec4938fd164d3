/*
 * Checks how TestCenterCommandLineManager turns an argument array into command events.
 * CreateManager subscribes one handler per command that appends a label, with any parameters, to a
 * list. After Parse and then Execute, that list shows which commands ran and in what order;
 * args[0] is the program name.
 */
using System.Collections.Generic;
using CALREFEN.Common.CommandLine;
using Tool.TestCenter.Core;
using Xunit;

namespace Robotics.Tests
{
	public class TestCenterTests
	{
		private static (TestCenterCommandLineManager Manager, List<string> Fired) CreateManager()
		{
			var fired = new List<string>();
			var manager = new TestCenterCommandLineManager();
			manager.SetFieldServiceModeCommand += c => fired.Add("FieldService");
			manager.SetDeliveryModeCommand += c => fired.Add("DeliveryTest");
			manager.SetProductionModeCommand += c => fired.Add("Production");
			manager.SetSlotIndexCommand += c => fired.Add("Slot " + string.Join(" ", c.Parameter));
			manager.CryptTestSpecCommand += c => fired.Add("Crypt " + string.Join(" ", c.Parameter));
			return (manager, fired);
		}

		[Fact]
		public void CommandLine_StartsTheModeItNamesWithItsSlot()
		{
			var (manager, fired) = CreateManager();

			manager.Parse(new[] { "TestCenter.exe", "--DeliveryTest", "-sl", "2" });
			manager.Execute();

			Assert.Equal(new[] { "DeliveryTest", "Slot 2" }, fired);
		}

		[Fact]
		public void CommandLine_RejectsSlotOrCryptWithoutTheirValues()
		{
			var (manager, fired) = CreateManager();

			// Only -p is recorded: -sl is followed directly by another switch, and -c has just two
			// values after it, so neither Slot nor Crypt fires.
			manager.Parse(new[] { "TestCenter.exe", "-p", "-sl", "-c", "password", "source.ini" });
			manager.Execute();

			Assert.Equal(new[] { "Production" }, fired);
		}
	}
}
