/*
 * Builds the view model for a message dialog that shows one device's hardware details and offers
 * firmware actions. The constructor takes the whole list of device infos plus the one to show. It
 * turns the displayed info's fields into localizable strings and adds the dialog buttons. Firmware
 * export and update work is handed to the MainViewModel passed in. The update buttons receive the
 * full list, not only the displayed entry.
 */
using CALREFEN.Common.Data;
using CALREFEN.UI.WPF.ViewModels;
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.Driver.Constants;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class DeviceInfoDialogViewModel : MessageDialogViewModel
    {
        public MainViewModel Main { get; private set; }

        public List<DeviceHardwareInfo> Model { get; private set; }

        public LazyLocalizationString Name { get; private set; }
        public LazyLocalizationString SapNumber { get; private set; }
        public LazyLocalizationString ElectronicRevision { get; private set; }
        public LazyLocalizationString FirmwareVersion { get; private set; }
        public LazyLocalizationString DeviceSerial { get; private set; }
        public LazyLocalizationString BundleInfo { get; private set; }
        public bool ShowBundleInfo { get; private set; }
        public LazyLocalizationString ProductRevisionInfo { get; private set; }
        public bool ShowProductRevisionInfo { get; private set; }

        /// <summary>
        /// The info dialog that was shown before this one.
        /// </summary>
        public DeviceInfoDialogViewModel PreviousPanelViewModel { get; set; }

        public DeviceInfoDialogViewModel(MainViewModel main, List<DeviceHardwareInfo> deviceInfos,
                                         DeviceHardwareInfo infoToDisplay)
        {
            // The info to show must be an element of the list, otherwise ArgumentException is
            // thrown. A null list fails here with NullReferenceException. A null main fails later,
            // when its export command is read for the buttons.
            if (!deviceInfos.Contains(infoToDisplay))
                throw new ArgumentException("infoToDisplay");

            Main = main;

            var deviceInfo = infoToDisplay;

            Model = deviceInfos;

            // When HasValidHardwareInfo is false, the name, SAP number, electronic revision,
            // firmware version and serial each show the same localized not-available text instead
            // of the device values. Revisions and versions are formatted with Babel's current
            // culture.
            Name = new LazyLocalizationString(deviceInfo.HasValidHardwareInfo ? deviceInfo.ProductName : "DeviceInfoNotAvailableText".ToLocalizableText());
            SapNumber = new LazyLocalizationString(deviceInfo.HasValidHardwareInfo ? deviceInfo.SapNumber : "DeviceInfoNotAvailableText".ToLocalizableText());
            ElectronicRevision = new LazyLocalizationString(deviceInfo.HasValidHardwareInfo ? deviceInfo.ElectronicRevision.ToString(Babel.Babel.CurrentCulture) : "DeviceInfoNotAvailableText".ToLocalizableText());
            FirmwareVersion = new LazyLocalizationString(deviceInfo.HasValidHardwareInfo ? deviceInfo.FirmwareBundleVersion.ToString(Babel.Babel.CurrentCulture) : "DeviceInfoNotAvailableText".ToLocalizableText());
            DeviceSerial = new LazyLocalizationString(deviceInfo.HasValidHardwareInfo ? deviceInfo.DeviceSerial : "DeviceInfoNotAvailableText".ToLocalizableText());
            // Bundle and product revision info are taken as they are, whatever the hardware info
            // is. A product revision made only of whitespace hides its row, while bundle info is
            // hidden only when it is null or empty.
            BundleInfo = new LazyLocalizationString(deviceInfo.FirmwareBundleInfo);
            ShowBundleInfo = !string.IsNullOrEmpty(deviceInfo.FirmwareBundleInfo);

            ProductRevisionInfo =  new LazyLocalizationString(deviceInfo.ProductRevisionInfo);
            ShowProductRevisionInfo = !string.IsNullOrWhiteSpace(deviceInfo.ProductRevisionInfo);

            Caption = "DeviceInfoDialogCaption".ToLocalizableText();
            Style = MessageDialogStyle.CustomMessage;
            Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), true, true) { Dialog = this });
            Buttons.Add(new MessageDialogButtonViewModel("DeviceInfoDialogExportDetailsButton".Localize(), Main.WriteFirmwareToFileCommand, false, false) {Dialog = this});

            // The update button runs in FirmwareUpdateMode.Update and can only run while Main
            // allows a firmware update from file and the displayed device supports firmware
            // updates. The lambda captures that device info.
            Buttons.Add(new MessageDialogButtonViewModel("DeviceInfoDialogUpdateFirmwareButton".Localize(),
                                                         new RelayCommand(
                                                             () => { Main.UpdateFirmwareFromFile(this, deviceInfos, FirmwareUpdateMode.Update); },
                                                             () => Main.UpdateFirmwareFromFileCanExecute() && deviceInfo.SupportsFirmwareUpdate), false, false)
                                                         { Dialog = this });

            // The initial firmware button exists only in service mode. It calls the same Main
            // method without a mode argument and uses the same can-execute rule.
            if (App.ServiceMode)
            {
                Buttons.Add(new MessageDialogButtonViewModel("DeviceInfoDialogInitialFirmwareButton".Localize(), new RelayCommand(
                    () => { Main.UpdateFirmwareFromFile(this, deviceInfos); },
                    () => Main.UpdateFirmwareFromFileCanExecute() && deviceInfo.SupportsFirmwareUpdate), false, false) { Dialog = this });
            }
        }
    }
}
