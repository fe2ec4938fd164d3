/*
 * Asks the operator for a personnel number and stores the matching name as the workflow's
 * operator. ExecuteOperations skips the prompt when no personnel data loads or when the controller
 * does not ask for scanning. Otherwise it shows the input dialog again until a known number is
 * entered. If the user declines to retry, the task ends with AbortAndNewDevice.
 */
using System.Diagnostics.CodeAnalysis;
using Tool.TestCenter.Core;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("ScanPersonnelNumber")]
    public class TcTaskScanPersonnelNumber : TcTaskRegistrar
    {
        public override bool InitializeParameters(string specName)
        {
            return true;
        }

        public override TcTaskResult ExecuteOperations()
        {
            var dictNumberToName = ProductionTaskServiceInstance.LoadPersonnelData();

            if (dictNumberToName.Count == 0)
            {
                return TcTaskResult.Continue;
            }
            var controller = TestCenterTestManager.Instance?.GetWorkflowController();
            if (!controller.ScanPersonnelNumber)
            {
                return TcTaskResult.Continue;
            }

            var actionEnterPersonnelNumber = "ActionEnterPersonnelNumber";
            var errorPersonnelNumber = "ErrorPersonnelNumber{0}";
            var input = string.Empty;
            var pattern = "[0-9]";
            var dummy = "[0-9]{6,}";

            do
            {
                input = UILink.ShowInputField(actionEnterPersonnelNumber, input, pattern, dummy,
                    false,
                    (s) => dictNumberToName.ContainsKey(s.TrimStart('0')));

                // Parsing and then formatting the number drops leading zeros, so "000123" is
                // looked up as "123". This matches the leading-zero trim done by the dialog's
                // validator.
                if (int.TryParse(input, out var numberInt))
                {
                    var number = numberInt.ToString();
                    if (dictNumberToName.ContainsKey(number))
                    {
                        controller.Operator = dictNumberToName[number];
                        // The quality data store is optional; when it exists, it gets the same
                        // operator name.
                        if (controller.TcQualityDataStore != null)
                            controller.TcQualityDataStore.Operator = controller.Operator;

                        return TcTaskResult.Continue;
                    }
                }
            } while (UILink.ShowUserMessage(errorPersonnelNumber, null, UserMessageType.YesNo, null, 0, new string[1] { input }) != ButtonResult.Button2);

            return TcTaskResult.AbortAndNewDevice;
        }
    }
}
