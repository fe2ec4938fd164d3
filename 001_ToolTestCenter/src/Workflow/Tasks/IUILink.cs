/*
 * Declares the dialog surface a task uses to reach the operator. It covers progress, status,
 * message, error and warning dialogs; file, list, text and IP-address inputs; and a test-spec data
 * view. Extending IExecutionControl, the same object also carries cancel and blocking calls.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using EvraFen.QualityData;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.Workflow.Tasks
{
    public interface IUILink : IExecutionControl
    {
        /// <summary>
        /// messageParameters is a plain array placed before the params titleParameters, so trailing
        /// loose strings bind to the title, while message parameters must be passed as an array.
        /// </summary>
        bool ShowProgressMessage(string message, double percent, bool resetCancelStatus, string title = "",
            int titleFontSize = 18, bool bold = false, string[] messageParameters = null,
            params string[] titleParameters);

        /// <summary>
        /// defaultButtonIndex is unsigned and starts at 0. Message and info each take their own
        /// parameter array.
        /// </summary>
        ButtonResult ShowUserMessage(string message, string info = "", UserMessageType userMessageType = UserMessageType.Ok,
            string imageFullPath = null, uint defaultButtonIndex = 0, string[] messageParams = null,
            string[] infoParams = null);

        /// <summary>
        /// Adds infoSmallerHeight with its own parameter array. A call with three leading strings
        /// picks this overload, because the first overload's third parameter is a UserMessageType.
        /// </summary>
        ButtonResult ShowUserMessage(string message, string info, string infoSmallerHeight,
            UserMessageType userMessageType = UserMessageType.Ok, string imageFullPath = null, uint defaultButtonIndex = 0,
            string[] messageParams = null, string[] infoParams = null, string[] infoSmallerHeightParams = null);

        void ShowStatusMessage(string text, bool showSpinner = false, params string[] parameters);

        string ShowFileListSelector(string msg, string filter, string defaultPath, params string[] parameters);

        ButtonResult ShowTestSpecTestData(ITestData iTestData, string message = null,
            UserMessageType userMessageType = UserMessageType.UnKnown, LazyLocalizationString errorLocString = null,
            ErrorDisplayType errorDisplayType = ErrorDisplayType.Error, params string[] parameters);

        /// <summary>
        /// Text can be checked by the two regex strings and by fnIsValid, a callback taking the
        /// text and returning bool; all three are optional.
        /// </summary>
        string ShowInputField(string message, string defaultText, string regexCharacters = "",
            string regexOnEnter = "", bool enableEvaluation = false, Func<string, bool> fnIsValid = null,
            params string[] parameters);

        string ShowFileSelector(string message, string filter, bool fileIsDirectory = false,
            string defaultPath = null, params string[] parameters);

        T ShowListSelector<T>(string message, IEnumerable<T> items, params string[] parameters);

        string ShowIpAddrInputField(string message, string defaultText, params string[] parameters);

        ButtonResult ShowErrorMessage(UserMessageType userMessageType, string message, string info = "",
            string[] messageParams = null, string[] infoParams = null);

        ButtonResult ShowWarningMessage(UserMessageType userMessageType, string message, string info,
            string[] messageParams = null, string[] infoParams = null);
    }
}
