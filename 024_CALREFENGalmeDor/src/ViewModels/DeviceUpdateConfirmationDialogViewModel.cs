/*
 * Builds the confirmation dialog shown before a firmware update, comparing the device's current
 * info with the info from the update source. It looks for one device info in both lists that
 * shares a component address. It then checks whether the SAP number and electronic revision match.
 * From that check it chooses one of three dialogs: a plain confirmation, a forced-update warning
 * in service mode, or an error that only allows OK. The callbacks passed in run when the user
 * accepts or cancels. A forced update asks a second time through the dialog host.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class DeviceUpdateConfirmationDialogViewModel : MessageDialogViewModel
    {
        private readonly Action _onOk;
        private readonly Action _onCancel;
        private readonly MessageDialogHostViewModel _messageDialogHost;

        public LazyLocalizationString Name { get; private set; }
        public bool ShowName { get; private set; }
        public LazyLocalizationString BundleInfo { get; private set; }
        public bool ShowBundleInfo { get; private set; }
        public LazyLocalizationString ProductRevisionInfo { get; private set; }
        public bool ShowProductRevisionInfo { get; private set; }
        public LazyLocalizationString SapNumber { get; private set; }
        public bool ShowSapNumber { get; private set; }

        public LazyLocalizationString ElectronicRevision { get; private set; }
        public bool ShowHardwareRevision { get; private set; }

        public LazyLocalizationString FirmwareVersion { get; private set; }
        public bool ShowFirmwareVersion { get; private set; }

        public LazyLocalizationString DeviceSerial { get; private set; }

        /// <summary>
        /// Both dialogs' Model lists must be non-empty. When no address matches, element 0 of each
        /// list is read, and an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public DeviceUpdateConfirmationDialogViewModel(DeviceInfoDialogViewModel current, DeviceInfoDialogViewModel updateTo,
                                                       MessageDialogHostViewModel messageDialogHost, Action onOk, Action onCancel)
        {
            _onOk = onOk;
            _onCancel = onCancel;
            _messageDialogHost = messageDialogHost;

            DeviceHardwareInfo mostUpToDateForThisDevice = null;
            DeviceHardwareInfo mostUpToDateToUpdateTo = null;

            // Walks the update source in order and stops at the first info whose
            // ComponentAddressForInfos is also in the current model. Find returns the first
            // current info with that address. For example, if the source has addresses [5, 2] and
            // the current model has [2, 5], the pair for address 5 is used.
            foreach (var infoToUpdateTo in updateTo.Model)
            {
                mostUpToDateForThisDevice = current.Model.Find(i => i.ComponentAddressForInfos == infoToUpdateTo.ComponentAddressForInfos);
                if (mostUpToDateForThisDevice != null)
                {
                    mostUpToDateToUpdateTo = infoToUpdateTo;
                    break;
                }
            }

            // may happen if no device with firmware version info is selected, pick the first one
            if (mostUpToDateToUpdateTo == null)
            {
                mostUpToDateForThisDevice = current.Model[0];
                mostUpToDateToUpdateTo = updateTo.Model[0];
            }

            // Versions count as matching only when both the SAP number and the electronic revision
            // are equal. The electronic revision is compared with ==.
            var sapNumberMatch = mostUpToDateToUpdateTo.SapNumber == mostUpToDateForThisDevice.SapNumber; //also device info not set
            var electronicRevisionMatch = mostUpToDateToUpdateTo.ElectronicRevision == mostUpToDateForThisDevice.ElectronicRevision;
            var versionsMatching = sapNumberMatch && electronicRevisionMatch;

            var thisName =  new LazyLocalizationString(mostUpToDateForThisDevice.ProductName);
            var  name  = new LazyLocalizationString(mostUpToDateToUpdateTo.ProductName);
            // The name is shown on its own when the SAP numbers match or the two name strings
            // compare equal. Otherwise the update-to text is used, with the target name first and
            // the current name second, which is the same order as for the SAP number and revision
            // below.
            Name =  sapNumberMatch || name == thisName ? name :  (LocalizableText)"DeviceUpdateConfirmationDialogUpdateToParameter".ToLocalizableText(new object[] { name, thisName});
            ShowName = !string.IsNullOrEmpty(mostUpToDateToUpdateTo.ProductName);

            DeviceSerial = new LazyLocalizationString(mostUpToDateForThisDevice.DeviceSerial);

            var thisSapNumber = new LazyLocalizationString(mostUpToDateForThisDevice.SapNumber);
            var sapNumber =new LazyLocalizationString(mostUpToDateToUpdateTo.SapNumber);
            SapNumber = sapNumberMatch ? thisSapNumber : (LocalizableText)"DeviceUpdateConfirmationDialogUpdateToParameter".ToLocalizableText(new object[] { sapNumber, thisSapNumber });
            ShowSapNumber = true;

            var thisElectronicRevision = new LazyLocalizationString(mostUpToDateForThisDevice.ElectronicRevision.ToString());
            var electronicRevision = new LazyLocalizationString(mostUpToDateToUpdateTo.ElectronicRevision.ToString());
            ElectronicRevision = electronicRevisionMatch ? thisElectronicRevision : (LocalizableText)"DeviceUpdateConfirmationDialogUpdateToParameter".ToLocalizableText(new object[] { electronicRevision, thisElectronicRevision });
            ShowHardwareRevision = true;

            var thisFirmwareVersion = new LazyLocalizationString(mostUpToDateForThisDevice.FirmwareBundleVersion.ToString());
            var firmwareVersion = new LazyLocalizationString(mostUpToDateToUpdateTo.FirmwareBundleVersion.ToString());
            // The firmware version always uses the update-to form with target and current
            // versions, even when they are equal. Unlike the other rows, it has no match test.
            FirmwareVersion = (LocalizableText)"DeviceUpdateConfirmationDialogUpdateToParameter".ToLocalizableText(new object[] { firmwareVersion, thisFirmwareVersion });
            ShowFirmwareVersion = true;

            BundleInfo = new LazyLocalizationString(mostUpToDateToUpdateTo.FirmwareBundleInfo);
            ShowBundleInfo = !string.IsNullOrEmpty(mostUpToDateToUpdateTo.FirmwareBundleInfo);

            ProductRevisionInfo = new LazyLocalizationString(mostUpToDateToUpdateTo.ProductRevisionInfo);
            ShowProductRevisionInfo = !string.IsNullOrWhiteSpace(mostUpToDateToUpdateTo.ProductRevisionInfo);

            // Matching versions give an acknowledge-style confirmation. In service mode a mismatch
            // gives a warning that can still go on. Outside service mode a mismatch gives an error
            // whose only button cancels.
            if (versionsMatching || App.ServiceMode)
            {
                if (versionsMatching)
                {
                    Caption = "DeviceUpdateConfirmationDialogCaption".ToLocalizableText();
                    Message = "DeviceUpdateConfirmationDialogMessage".ToLocalizableText();
                    Symbol = CommonSymbols.Denoter.AcknowledgeIcon;
                    Style = MessageDialogStyle.CustomSymbol;
                }
                else
                {
                    Caption = "DeviceForceUpdateConfirmationDialogCaption".ToLocalizableText();
                    Message = "DeviceForceUpdateConfirmationDialogMessage".ToLocalizableText();
                    Symbol = CommonSymbols.Denoter.WarningIcon;
                    Style = MessageDialogStyle.Warning;
                }

                // OK does not call onOk directly; it goes through Ok, which adds a second
                // confirmation when versions differ.
                Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), () => Ok(versionsMatching), false, false, true) { Dialog = this });
                Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), onCancel, true, true, true) { Dialog = this });
            }
            else
            {
                Caption = "DeviceUpdateVersionMismatchDialogCaption".ToLocalizableText();
                Message = "DeviceUpdateVersionMismatchDialogMessage".ToLocalizableText();
                Symbol = CommonSymbols.Denoter.ErrorIcon;
                Style = MessageDialogStyle.Error;
                Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), onCancel, true, true, true) { Dialog = this });
            }
        }

        /// <summary>
        /// On a mismatch, OK opens a second warning through the dialog host and returns, so onOk
        /// runs only if that warning is confirmed, and its Cancel runs onCancel. With matching
        /// versions onOk runs at once.
        /// </summary>
        private void Ok(bool versionsMatching)
        {
            if (!versionsMatching)
            {
                _messageDialogHost.ShowDialog(MessageDialogStyle.Warning, MessageDialogCommonSymbol.Warning, "DeviceUpdateMismatchConfirmationDialogCaption".Localize(),
                                              "DeviceUpdateMismatchConfirmationDialogMessage".Localize(),
                                              new[]
                                              {
                                                  new MessageDialogButtonViewModel("OK".Localize(), _onOk, false, false, true),
                                                  new MessageDialogButtonViewModel("Cancel".Localize(), _onCancel, true, true, true)
                                              });
                return;
            }
            _onOk();
        }
    }
}
