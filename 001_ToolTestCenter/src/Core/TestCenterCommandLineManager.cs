/*
 * Registers the TestCenter command-line switches and raises one event per switch after parsing.
 * When normal parsing finds no available and correct command, a single bare argument is reparsed
 * as if it had been given with -i, so it is imported as a test spec folder.
 */
using CALREFEN.Common.CommandLine;
using System;
using System.Linq;

namespace Tool.TestCenter.Core
{
    internal class TestCenterCommandLineManager : CommandLineManager
    {
        internal event CommandHandler? SetFieldServiceModeCommand;
        internal event CommandHandler? SetDeliveryModeCommand;
        internal event CommandHandler? SetProductionModeCommand;
        internal event CommandHandler? ImportTestSpecCommand;
        internal event CommandHandler? CryptTestSpecCommand;
        internal event CommandHandler? SetSlotIndexCommand;

        internal TestCenterCommandLineManager() : base(CommandMode.Application)
        {
            // The event is read through a lambda when the command fires, so handlers attached
            // after this constructor are still called; the longer overloads also give an example
            // value and the expected argument count.
            AddCommand("s", "FieldService", "Start the TestCenter in ApplicationMode=FieldService.", () => SetFieldServiceModeCommand, true);
            AddCommand("d", "DeliveryTest", "Start the TestCenter in ApplicationMode=DeliveryTest.", () => SetDeliveryModeCommand, true);
            AddCommand("p", "Production", "Start the TestCenter in ApplicationMode=Production.", () => SetProductionModeCommand, true);
            AddCommand("i", "Import", "Import the test spec from given folder.", "c:\\Temp", 1, () => ImportTestSpecCommand, true);
            AddCommand("c", "Crypt", "Crypt the given testspec by given password.", "password srcfilename dstfilename", 3, () => CryptTestSpecCommand, true);
            // The help text asks for a slot index of at least 1.
            AddCommand("sl", "Slot", "Set the slot index (>= 1) for multiple instances.", "2", 1, () => SetSlotIndexCommand, true);
        }

        public override void Parse()
        {
            base.Parse();
            if (!Commands.Any((x) => x.IsAvailableAndCorrect))
            {
                var cla = Environment.GetCommandLineArgs();
                // Length 2 means the program path plus exactly one argument.
                if (cla.Length == 2)
                {
#pragma warning disable CS8625 // Literal kann nicht in einen Nicht-NULL-Verweistyp konvertiert werden.
                    // cla[0] stays first, keeping the same shape as GetCommandLineArgs for the
                    // base parser.
                    Parse(new string[] { cla[0], "-i", cla[1] });
#pragma warning restore CS8625 // Literal kann nicht in einen Nicht-NULL-Verweistyp konvertiert werden.
                }
            }
        }

    }
}
