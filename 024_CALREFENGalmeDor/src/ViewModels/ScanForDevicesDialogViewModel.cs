/*
 * Scans for devices in the background behind a wait dialog, then lists the found devices in a
 * selection dialog. That dialog offers an Add action and, outside SMC mode, a Change IP Address
 * action. The wait dialog is captured before the task starts and closed in finally on every path:
 * empty result, success or exception. Adding links the device into the equipment composable and
 * selects it in the configuration pane used by the current mode. It then marks the configuration
 * modified. Scan exceptions are written to the error log instead of being shown as a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Driver;
using CALREFEN.Driver.DeviceHandling;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public static class ScanForDevicesDialogViewModel
    {
        public static void Show(bool canAdd, bool canChangeIP, MessageDialogHostViewModel host, MainViewModel mainViewModel)
        {
            host.ShowDialog(MessageDialogStyle.Automatic, "Scanning for devices".Localize(), "Please wait while scanning for devices.\nThis may take a while ...".Localize());
            // Read right after showing, so the reference closed later is this wait dialog and not
            // one shown afterwards.
            MessageDialogViewModel dialog = host.ActiveDialog;

            Task.Run(() =>
                    {
                        try
                        {
                            List<IDevice> odp = DeviceScanner.Scan();
                            // An empty result shows a message with a single OK button and returns.
                            // The finally block still closes the wait dialog.
                            if (odp.Count == 0)
                            {
                                host.ShowDialog(MessageDialogStyle.Automatic, "Scanning for devices".Localize(), "No devices found.".Localize(), new MessageDialogButtonViewModel("OK".Localize(), true));
                                return;
                            }

                            // Runs only when the user confirms Add, using MainViewModel.Instance
                            // as it is at that moment.
                            Action<IDevice> addAction    = device =>
                                                           {
                                                               MainViewModel mvm = MainViewModel.Instance;
                                                               mvm.Equipment.Composable.AddLink(ObservableComposable.GetOrCreate(device));
                                                               if (mvm.IsSmc)
                                                               {
                                                                   // First throws if no SMC configuration pane exists;
                                                                   // the new device view model is added already
                                                                   // selected.
                                                                   SMCConfigurationPaneViewModel configurationPane = mvm.Panes.OfType<SMCConfigurationPaneViewModel>().First();
                                                                   DeviceViewModel               deviceVm          = new DeviceViewModel(ObservableComposable.GetOrCreate(device)) { IsSelected = true};
                                                                   configurationPane.Devices.Add(deviceVm, true);
                                                               }
                                                               else
                                                               {
                                                                   ConfigurationPaneViewModel configurationPane = mvm.Panes.OfType<ConfigurationPaneViewModel>().First();
                                                                   ComposableTreeViewModel    composableTree    = configurationPane.ComposableTree;
                                                                   // Takes the first equipment item in depth-first
                                                                   // order and expands it. The child whose underlying
                                                                   // composable is the same object as the device then
                                                                   // becomes the selection; First throws if no such
                                                                   // child exists.
                                                                   ComposableTreeItemViewModel rootItem         = composableTree.RootItem.EnumerateChildrenDepthFirst().First(x => x.Composable.AsEquipment != null);
                                                                   rootItem.IsExpanded          = true;
                                                                   composableTree.SelectedItem  = rootItem.Children.First(x => ReferenceEquals(x.Composable.Composable, device));
                                                               }

                                                               // Marks the setup modified so the added device
                                                               // counts as an unsaved change.
                                                               mvm.IsModified = true;
                                                           };

                            // Null in SMC mode, which makes the selection dialog show only Add and
                            // Cancel.
                            Action<IDevice> changeIPAddressAction = MainViewModel.Instance.IsSmc ? null : (device =>
                                                                                                            {
                                                                                                                ChangeDeviceIPAddressDialogViewModel.Show(device, host, mainViewModel);
                                                                                                            });

                            // canAdd enables Add for every device alike. Change IP additionally
                            // requires the device itself to allow an address change.
                            SelectDevicesDialogViewModel.Show(odp.ToArray(),
                                                              addAction,
                                                              device => canAdd,
                                                              "Add".Localize(),
                                                              changeIPAddressAction,
                                                              device => canChangeIP && device.CanChangeDeviceAddress,
                                                              "Change IP Address...".Localize(),
                                                              host,
                                                              "Devices found".Localize());
                        }
                        catch (Exception ex)
                        {
                            // Any exception from scanning or building the dialog is logged under
                            // the no-devices message; no dialog is shown for it.
                            ErrorLogViewModel.Instance.AddError("No devices found.".Localize(), ex);
                        }
                        finally
                        {
                            // Closes the wait dialog in every path, including the early return
                            // after an empty scan.
                            dialog.Close();
                        }
                    });
        }
    }
}
