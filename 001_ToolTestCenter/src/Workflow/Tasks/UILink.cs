/*
 * Runs a wizard-style UI from a worker thread by placing a view model into the shared view model's
 * Content and handing the wizard navigation to it. The blocking Show methods follow one order:
 * ResetBlocking, install a callback that calls Set, publish the view model, WaitOne, then read the
 * result from that view model. A force cancel leaves the wait handle signaled for good, so every
 * later wait returns at once, and it also cancels the static token used by the static dialog
 * overload. Several Show methods reuse the current Content when its type matches, so values not
 * overwritten carry over from the previous call.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit;
using EvraFen.QualityData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.Workflow.Tasks
{
    public class UILink : IUILink, IExecutionControl
    {
        /// <summary>
        /// Set once by ForceCancelRequest and never cleared in this class; while true,
        /// ResetBlocking skips the reset.
        /// </summary>
        private bool _forceCancelRequest;
        private readonly IGenericTestCenterViewModel _viewModel;
        /// <summary>
        /// Starts non-signaled and also serves as the lock object for the cancel flag.
        /// </summary>
        private ManualResetEvent _mre = new ManualResetEvent(false);
        /// <summary>
        /// Int32.MaxValue milliseconds is about 24.8 days, so waits in practice last until Set or a
        /// force cancel.
        /// </summary>
        private readonly int _millisecondsTimeout = Int32.MaxValue;
        /// <summary>
        /// Static, so it is shared by all instances; it holds the token of the most recent static
        /// ShowUserMessage dialog.
        /// </summary>
        private static CancellationTokenSource _cts;

        public UILink(IGenericTestCenterViewModel viewModel)
        {
            _viewModel = viewModel;
            // Clearing Content means the first Show call cannot pick up a view model left over
            // from earlier use.
            _viewModel.Content = null;
        }
        /// <summary>
        /// Leaves Content untouched and only overlays navigation and the error text; afterwards it
        /// restores the current Content's navigation (null when Content is null) and clears the
        /// text.
        /// </summary>
        private ButtonResult ShowWarningOrErrorMessage(ErrorDisplayType errorDisplayType,
            UserMessageType userMessageType, string message, string info,
            string[]? messageParams = null, string[]? infoParams = null)
        {
            // The reset must come before the callback can fire, otherwise an early button press
            // could be erased by a later reset.
            ResetBlocking();
            ErrorMessageViewModel errorMessageViewModel = new ErrorMessageViewModel(userMessageType, errorDisplayType);
            errorMessageViewModel.SetWizardNavigation();
            errorMessageViewModel.SetMessage(message, info, messageParams, infoParams);
            errorMessageViewModel.SetCallBack(() => Set());
            _viewModel.OverrideWizardNavigation(errorMessageViewModel.WizardNavigation);
            // The flag passed is true only for ErrorDisplayType.Error, so warnings are flagged
            // false.
            _viewModel.OverrideErrorMessage(errorMessageViewModel.ErrorMessage.Message, errorDisplayType == ErrorDisplayType.Error);
            WaitOne(_millisecondsTimeout);
            _viewModel.OverrideWizardNavigation(_viewModel.Content?.WizardNavigation);
            _viewModel.OverrideErrorMessage(null, false);
            return errorMessageViewModel.ResultValue;
        }

        public void ResetBlocking()
        {
            // Checking and resetting under the same lock as ForceCancelRequest stops a reset from
            // undoing a cancel that arrives at the same moment.
            lock (_mre)
            {
                if (!_forceCancelRequest)
                    _mre.Reset();
            }
        }

        public void ForceCancelRequest()
        {
            lock (_mre)
            {
                _forceCancelRequest = true;
                _mre?.Set();
            }
            // Cancels the static dialog's token outside the lock; it has no effect when no static
            // dialog has been started.
            _cts?.Cancel();
        }
        
        public bool IsForceCancelRequest()
        {
            lock (_mre)
            {
                return _forceCancelRequest;
            }
        }

        /// <summary>
        /// Invoked through the callbacks handed to the view models when the user finishes a step.
        /// </summary>
        public void Set()
        {
            _mre.Set();
        }

        public void WaitOne()
        {
            _mre.WaitOne();
        }

        public void WaitOne(int millisecondsTimeout)
        {
            // The timeout result is ignored, so callers cannot tell an expired wait from a
            // signaled one.
            _mre.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Does not block; an empty navigation view model is installed in place of the previous
        /// step's navigation.
        /// </summary>
        public void ShowStatusMessage(string message, bool showSpinner = true, params string[] parameters)
        {
            _viewModel.Content = new StatusMessageViewModel(message, showSpinner, parameters);
            _viewModel.OverrideWizardNavigation(new WizardNavigationViewModel());
        }

        public bool ShowProgressMessage(string message, double percent, bool resetCancelStatus, string title = "", int titleFontSize = 18, bool bold = false, string[] messageParameters = null, params string[] titleParameters)
        {
            // When a progress view model is already shown, it is updated in place, so its
            // CancelRequested survives between calls; the constructor values are overwritten just
            // below anyway.
            var vm = _viewModel.Content as ProgressMessageViewModel ?? new ProgressMessageViewModel(message, percent);
            // Only this flag clears a previous user cancel, so a caller polling in a loop must
            // pass false to keep seeing it.
            if (resetCancelStatus)
                vm.CancelRequested = false;

            vm.Message = message;
            vm.Percent = percent;
            vm.Title = title;
            vm.MessageParameters = messageParameters;
            vm.TitleParameters = titleParameters;
            vm.TitleFontSize = titleFontSize;
            vm.TitleFontWeight = bold ? FontWeights.Bold : FontWeights.Normal;

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);

            // Returns true to mean "keep going": false when the user pressed cancel or a force
            // cancel was issued.
            return !vm.CancelRequested && !IsForceCancelRequest();
        }

        public ButtonResult ShowUserMessage(string message, string info, UserMessageType userMessageType,
            string imageFullPath = null, uint defaultButtonIndex = 0, string[] messageParams = null, string[] infoParams = null)
        {
            return ShowUserMessage(message, info, null, userMessageType, imageFullPath, defaultButtonIndex, messageParams, infoParams);
        }
        public ButtonResult ShowUserMessage(string message, string info, string infoSmallerHeight, UserMessageType userMessageType,
            string imageFullPath = null, uint defaultButtonIndex = 0, string[] messageParams = null, string[] infoParams = null, string[] infoSmallerHeightParams = null)
        {
            ResetBlocking();
            var vm = _viewModel.Content as UserMessageViewModel;
            // The as-cast also accepts derived types; the exact type check replaces a derived view
            // model with a plain UserMessageViewModel.
            if (vm == null || _viewModel?.Content?.GetType() != typeof(UserMessageViewModel))
            {
                vm = new UserMessageViewModel();
            }
            // retValue is the fallback result derived from the message type and default button
            // index.
            vm.SetUserMessageType(userMessageType, out var retValue, defaultButtonIndex);
            vm.SetCallBack(() => Set());
            vm.MessageParameters = messageParams;
            vm.Message = message;
            vm.InfoParameters = infoParams;
            vm.Info2Parameters = infoSmallerHeightParams;
            vm.Info = info;
            vm.Info2 = infoSmallerHeight;
            vm.ImageFullPath = imageFullPath;

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            WaitOne(_millisecondsTimeout);
            // After the wait the message stays in Content but its navigation is replaced by an
            // empty one.
            _viewModel.OverrideWizardNavigation(new WizardNavigationViewModel());
            // The view model's own result wins; retValue is used only while ResultValue is still
            // UnKnown.
            return vm.ResultValue != ButtonResult.UnKnown ? vm.ResultValue : retValue;
        }
        /// <summary>
        /// Blocks only when userMessageType is not UnKnown; with the default it shows the data and
        /// returns at once.
        /// </summary>
        public ButtonResult ShowTestSpecTestData(ITestData iTestData, string message, UserMessageType userMessageType = UserMessageType.UnKnown, LazyLocalizationString errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error, params string[] parameters)
        {
            ResetBlocking();
            var vm = _viewModel.Content as TestSpecTestDataViewModel;
            if (vm == null || _viewModel?.Content?.GetType() != typeof(TestSpecTestDataViewModel))
            {
                vm = new TestSpecTestDataViewModel();
            }
            vm.SetUserMessageType(userMessageType, out var retValue, 0);
            vm.SetCallBack(() => Set());
            vm.MessageParameters = parameters;
            vm.Message = message;
            vm.UpdateTestData(iTestData);

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            // The error overlay is set only when a text is given, and cleared below under the same
            // condition.
            if (errorLocString != null)
            {
                _viewModel.OverrideErrorMessage(errorLocString, errorDisplayType == ErrorDisplayType.Error);
            }
            if (userMessageType != UserMessageType.UnKnown)
            {
                WaitOne(_millisecondsTimeout);
            }
            if (errorLocString != null)
            {
                _viewModel.OverrideErrorMessage(null, errorDisplayType == ErrorDisplayType.Error);
            }

            return vm.ResultValue != ButtonResult.UnKnown ? vm.ResultValue : retValue;
        }

        /// <summary>
        /// On a reused view model, empty patterns or an empty default leave the earlier values in
        /// place; the returned text is whatever InputData holds after the wait.
        /// </summary>
        public string ShowInputField(string message, string defaultText, string regexCharacters = "", string regexOnEnter = "", bool enableEvaluation = false, Func<string, bool> fnIsValid = null, params string[] parameters)
        {
            ResetBlocking();
            var vm = _viewModel.Content as InputFieldViewModel ?? new InputFieldViewModel();
            vm.SetCallBack(() => Set());
            vm.MessageParameters = parameters;
            vm.Message = message;
            vm.EnableEvaluation = enableEvaluation;
            vm.IsValidFunc = fnIsValid;
            if (!String.IsNullOrEmpty(regexCharacters))
                vm.PatternRegexCharacters = regexCharacters;
            if (!String.IsNullOrEmpty(regexOnEnter))
                vm.PatternRegexOnEnter = regexOnEnter;
            if (!String.IsNullOrEmpty(defaultText))
                vm.InputData = defaultText;

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            WaitOne(_millisecondsTimeout);
            return vm.InputData;
        }

        public string ShowFileSelector(string message, string filter, bool fileIsDirectory = false, string defaultPath = null, params string[] parameters)
        {
            ResetBlocking();
            var vm = _viewModel.Content as FileSelectorViewModel ?? new FileSelectorViewModel();
            vm.SetCallBack(() => Set());
            vm.MessageParameters = parameters;
            vm.Message = message;
            vm.Filter = filter;
            // Marked finished up front, unlike the list selectors, which start unfinished.
            vm.IsSelectionFinished = true;
            vm.DefaultPath = defaultPath;
            // Preselects a file only when defaultPath names an existing file, not a folder, and a
            // file is wanted; for example "C:\data\a.csv" sets FilePathFull to that path and
            // DefaultPath to "C:\data".
            if (defaultPath != null && !Directory.Exists(defaultPath) && File.Exists(defaultPath) && !fileIsDirectory)
            {
                vm.FilePathFull = defaultPath;
                vm.DefaultPath = Path.GetDirectoryName(defaultPath);
            }
            vm.FileIsDirectory = fileIsDirectory;

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            WaitOne(_millisecondsTimeout);
            return vm.FilePathFull;
        }

        public string ShowFileListSelector(string message, string filter, string path, params string[] parameters)
        {
            ResetBlocking();
            var vm = _viewModel.Content as FileListSelectorViewModel ?? new FileListSelectorViewModel();
            vm.SetCallBack(() => Set());
            vm.MessageParameters = parameters;
            vm.Message = message;
            vm.Filter = filter;
            vm.IsSelectionFinished = false;
            // The list is filled from path, and the chosen entry comes back through FilePathFull.
            vm.SetPath(path);

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            WaitOne(_millisecondsTimeout);
            return vm.FilePathFull;
        }

        /// <summary>
        /// Shows arbitrary items in the file-list view by their ToString text and maps the chosen
        /// text back to the item.
        /// </summary>
        public T ShowListSelector<T>(string message, IEnumerable<T> items, params string[] parameters)
        {
            ResetBlocking();
            var vm = _viewModel.Content as FileListSelectorViewModel ?? new FileListSelectorViewModel();
            vm.SetCallBack(() => Set());
            vm.MessageParameters = parameters;
            vm.Message = message;
            vm.Filter = "";
            vm.IsSelectionFinished = false;

            var wrapper = new Dictionary<string, T>();
            foreach (T item in items)
            {
                string path = item.ToString();
                // Two items with the same ToString text make Dictionary.Add throw
                // ArgumentException; a null item throws when ToString is called.
                wrapper.Add(path, item);
            }
            // An empty sequence returns default(T) without showing anything or waiting.
            if (wrapper.Count == 0)
                return default(T);

            vm.SetItems(wrapper.Keys);

            _viewModel.Content = vm;
            _viewModel.OverrideWizardNavigation(vm.WizardNavigation);
            WaitOne(_millisecondsTimeout);

            // No selection yields default(T), for example null for reference types.
            if (vm.FilePathFull == null)
                return default(T);

            // The selected text is a key added above, so the lookup recovers the original object.
            return wrapper[vm.FilePathFull];
        }

        public string ShowIpAddrInputField(string message, string defaultText, params string[] parameters)
        {
            // Restricts typed characters to digits and dots.
            string regexCharacters = "[0-9.]";
            string regexOnEnter = @"(^$|^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$)";

            return ShowInputField(message, defaultText, regexCharacters, regexOnEnter, false, null, parameters);
        }

        public ButtonResult ShowErrorMessage(UserMessageType userMessageType, string message, string info,
            string[]? messageParams = null, string[]? infoParams = null)
        {
            return ShowWarningOrErrorMessage(ErrorDisplayType.Error, userMessageType, message, info, messageParams, infoParams);
        }

        public ButtonResult ShowWarningMessage(UserMessageType userMessageType, string message, string info,
            string[]? messageParams = null, string[]? infoParams = null)
        {
            return ShowWarningOrErrorMessage(ErrorDisplayType.Warning, userMessageType, message, info, messageParams, infoParams);
        }

        /// <summary>
        /// Bypasses the view model and asks the application-wide InputManager for a modal dialog,
        /// blocking until it answers or the token is cancelled.
        /// </summary>
        public static int ShowUserMessage(string message, string info, MessageDialogStyle style = MessageDialogStyle.Large,
            UserMessageType type = UserMessageType.Ok, IEnumerable<string> buttonLabels = null)
        {
            // Custom labels are each localized; with none given, the labels follow the message
            // type, and a type not listed here yields no buttons.
            string[] PrepareButtons(UserMessageType typeBox, IEnumerable<string> buttons)
            {
                List<string> y = new List<String>();

                if (buttons == null || !buttons.Any())
                {
                    if (typeBox == UserMessageType.Ok || typeBox == UserMessageType.UnKnown)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Ok".Localize());
                    }
                    else if (typeBox == UserMessageType.OkCancel)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Ok".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_Cancel".Localize());
                    }
                    else if (typeBox == UserMessageType.YesNo)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Yes".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_No".Localize());
                    }
                    else if (typeBox == UserMessageType.OkRetry)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Ok".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_Retry".Localize());
                    }
                    else if (typeBox == UserMessageType.OkNok)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Ok".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_Nok".Localize());
                    }
                    else if (typeBox == UserMessageType.OkNokFixed)
                    {
                        y.Add("GenericView_UserMessageViewModel_Button_Ok".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_Nok".Localize());
                        y.Add("GenericView_UserMessageViewModel_Button_Fixed".Localize());
                    }
                }
                else
                {
                    y = buttons.Select(label => label.Localize()).ToList();
                }

                return y.ToArray();
            }

            // TryGet may yield null, in which case the cast below is null and the method returns
            // -1.
            var manager = ServiceLocator.TryGet<InputManager>();
            var request = new DialogRequest("UILink", message, info, style, InputRequestScope.Application,
                PrepareButtons(type, buttonLabels));

            // Each call replaces the static source, so ForceCancelRequest on any instance reaches
            // only the latest dialog.
            _cts = new CancellationTokenSource();
            MouseControl.ResetCursor();
            var response = (manager as IInputRequestManager)?.RequestAndWaitForResponse(request, TimeSpan.MaxValue, _cts.Token);
            // Cancelling once the response is in releases the token; a later ForceCancelRequest on
            // it has no further effect.
            _cts.Cancel();
            // Returns the pressed button's index, or -1 when there is no manager, no response, or
            // a response of another type.
            return (response as DialogResponse)?.ButtonIndex ?? -1;
        }
    }
}
