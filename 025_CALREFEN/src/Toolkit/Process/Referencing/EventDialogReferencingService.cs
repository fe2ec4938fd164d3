/*
 * Defines a referencing service that reports user-facing message boxes through the
 * ReferencingServiceMessageBox event rather than showing them itself. Each condition provider it
 * creates forwards its ShowMessageBox events to that event, with the service as sender. Dialog
 * requests with one or two buttons become MessageBoxEventArgs, and the handler's cancel answer is
 * returned. Rejected reference measurements are announced the same way unless their warnings were
 * already shown. Without a subscriber, no event is raised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.UI;

namespace CALREFEN.Toolkit.Process.Referencing
{
    public class EventDialogReferencingService : ReferencingService
    {
        public event EventHandler<MessageBoxEventArgs> ReferencingServiceMessageBox;

        public EventDialogReferencingService(string name, IEnumerable<IMeasurementUnit> measurementUnits, string historyBasePath) : 
            base(
                name, 
                measurementUnits, 
                null,
                null,
                historyBasePath)
        {
        }

        /// <summary>
        /// Each call returns a new provider instance, whose dialogs are raised as ReferencingServiceMessageBox events.
        /// </summary>
        protected override IReferenceConditionProvider GetReferenceConditionProvider()
        {
            var provider = new EventReferenceConditionProvider();
            // The lambda reads the event field when it runs, so subscribers added after the
            // provider was created still receive messages.
            provider.ShowMessageBox += (sender, e) => ReferencingServiceMessageBox?.Invoke(this, e);
            return provider;
        }

        /// <summary>
        /// Returns false without raising anything when there is no subscriber, the request is not a
        /// DialogRequest, or it has other than one or two button labels. Otherwise it returns
        /// whether the handler's response was a cancel.
        /// </summary>
        protected override bool AcceptReferenceMsgBox(IInputRequest inputRequest)
        {
            if (ReferencingServiceMessageBox == null)
                return false;

            DialogRequest request = inputRequest as DialogRequest;
            if (request == null)
                return false;

            int nButtons = request.ButtonLabels.Length;
            if (nButtons != 1 && nButtons != 2)
                return false;

            MessageBoxImage iconType;
            // Maps the dialog style to a message box icon: Error becomes Hand, Warning becomes
            // Exclamation, Question stays Question, and any other style becomes Asterisk.
            switch (request.Style)
            {
                case MessageDialogStyle.Error:
                    iconType = MessageBoxImage.Hand;
                    break;
                case MessageDialogStyle.Warning:
                    iconType = MessageBoxImage.Exclamation;
                    break;
                case MessageDialogStyle.Question:
                    iconType = MessageBoxImage.Question;
                    break;
                default:
                    iconType = MessageBoxImage.Asterisk;
                    break;
            }
            // One label gives OK, and two labels give OKCancel.
            MessageBoxButton buttonType = nButtons == 1 ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            MessageBoxEventArgs eventArgs = new MessageBoxEventArgs(request.Title.Localize(), request.Message.Localize(), 
                                                                    buttonType, iconType);
            eventArgs.PrepareButtons(request.ButtonLabels, true);

            ReferencingServiceMessageBox?.Invoke(this, eventArgs);

            // The result is read from the args after all handlers have run, so a handler must set
            // Response.
            return eventArgs.Response.IsCancelled;
        }

        /// <summary>
        /// Shows the rejection text as an informational OKCancel message. The handler's response is
        /// not read.
        /// </summary>
        protected override void OnWillRejectReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result, ToleranceLevel oldToleranceLevel, bool referenceResultWarningDialogsAlreadyShown)
        {
            if (ReferencingServiceMessageBox == null | referenceResultWarningDialogsAlreadyShown)
                return;

            string errorMessage = GetErrorMessage(result);
            LocalizableText text = GetReferenceEventText(measurementUnit, result.MeasurementUnitName, !result.Used, result.ToleranceLevel, result.ReferenceMeasurementType, errorMessage);
            var eventArgs = new MessageBoxEventArgs("ReferenceDisplayDialogCaption".Localize(), text.Localize(), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            eventArgs.PrepareButtons(null, true);

            ReferencingServiceMessageBox?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Returns the localized form of the given key through the Localize extension.
        /// </summary>
        public static string LocalizeHelper(string me)
        {
            return me.Localize();
        }
    }
}
