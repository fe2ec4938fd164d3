/*
 * Presents a localized error message with two buttons and reports which button the user pressed
 * through a single callback. The constructor fixes the message type and the display type.
 * SetMessage localizes the text into the ErrorDisplayViewModel. SetWizardNavigation builds both
 * buttons from the message type and wires them to the private press handlers, which record
 * ResultValue and then invoke the action stored by SetCallBack. ButtonOk, Button2 and
 * WizardNavigation stay null until SetWizardNavigation runs, so it has to be called before the
 * view binds to them.
 */
using System;
using Tool.TestCenter.ViewModel.Component;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.Common.Extensions;
using Microsoft.IdentityModel.Tokens;

namespace Tool.TestCenter.ViewModel.Generic
{
    /// <inheritdoc cref="IGenericContent" />
    public class ErrorMessageViewModel : ViewModelBase, IGenericContent
    {
        /// <summary>
        /// Invoked by both button handlers after ResultValue is set, so a listener can read which
        /// button closed the message; while it is null, a press only records the result.
        /// </summary>
        private Action callBack;

        /// <summary>
        /// Both values are kept from the constructor: the display type is passed to every
        /// AssignMessage call, and the message type selects which buttons SetWizardNavigation
        /// creates.
        /// </summary>
        private ErrorDisplayType _errorDisplayType;
        private UserMessageType _userMessageType;

        // Resource-IDs
        private const string ButtonTextOk = "GenericView_UserMessageViewModel_Button_Ok";
        private const string ButtonTextRetry = "GenericView_UserMessageViewModel_Button_Retry";

        /// <summary />
        public WizardNavigationViewModel WizardNavigation { get; private set; }

        /// <summary />
        public ErrorDisplayViewModel ErrorMessage { get; private set; }

        /// <summary />
        public ButtonResult ResultValue { get; private set; }

        /// <summary />
        public GenericButtonViewModel ButtonOk { get; private set; }

        /// <summary />
        public GenericButtonViewModel Button2 { get; private set; }

        /// <summary />
        /// <param name="userMessageType"></param>
        public ErrorMessageViewModel(UserMessageType userMessageType, ErrorDisplayType errorDisplayType)
        {
            ErrorMessage = new ErrorDisplayViewModel();
            _userMessageType = userMessageType;
            _errorDisplayType = errorDisplayType;
        }

        /// <summary />
        public void SetMessage(string message, string info, string[] messageParams, string[] infoParams)
        {
            string displayMessage = new LocalizableText(message, messageParams).Localize();
            string errorInfo = new LocalizableText(info, infoParams).Localize();
            // A null or empty localized info yields the message alone; otherwise the two are
            // joined with a newline, e.g. "Scan failed" and "Device busy" become "Scan
            // failed\nDevice busy".
            LazyLocalizationString messageInfo = errorInfo.IsNullOrEmpty() ? new LazyLocalizationString(displayMessage) : new LazyLocalizationString(displayMessage + "\n" + errorInfo);
            ErrorMessage.AssignMessage(messageInfo, _errorDisplayType);
        }

        /// <summary />
        public void SetWizardNavigation()
        {
            // Buttons based on the chosen UserMessageType
            UserMessageTypeAssigner.SetButtonBasedOnUserMessageType(_userMessageType, out GenericButtonViewModel okButton, out GenericButtonViewModel button2, out _);

            // Set important features
            okButton.IsDefault = true;
            // Only the first button is marked as default, so there is never more than one default
            // button in the navigation.
            button2.IsDefault = false;
            okButton.Command = new RelayCommand(ButtonOkPressed);
            button2.Command = new RelayCommand(Button2Pressed);
            ButtonOk = okButton;
            Button2 = button2;

            // Add Buttons to the navigation
            WizardNavigation = new WizardNavigationViewModel();
            WizardNavigation.AddCustomButton(ButtonOk);
            WizardNavigation.AddCustomButton(Button2);
        }

        /// <summary />
        public void SetCallBack(Action callBack)
        {
            // Replaces any earlier callback, so only the callback set last is invoked.
            this.callBack = callBack;
        }

        /// <summary />
        private void ButtonOkPressed()
        {
            // ResultValue is written before the callback runs, so the callback already sees which
            // button was pressed.
            ResultValue = ButtonResult.ButtonOk;
            callBack?.Invoke();
        }

        /// <summary />
        private void Button2Pressed()
        {
            ResultValue = ButtonResult.Button2;
            callBack?.Invoke();
        }

    }
}
