/*
 * Asks for a device's new IP address in a text input dialog and applies it in the background. The
 * callback ignores an unchanged address, opens a wait dialog, and runs the change on a thread-pool
 * task. That task re-syncs the composable's configuration properties and sets the main view
 * model's IsModified from whether the address changed. Failures go to the error log, and the wait
 * dialog is closed in every case.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.GalmeDor.ViewModels
{
    public static class ChangeDeviceIPAddressDialogViewModel
	{
	    /// <summary>
	    /// Matches text shaped as four dot-separated groups of one to three digits, such as
	    /// 10.0.0.5.
	    /// </summary>
	    static readonly Regex IPRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

		public static void Show(IDeviceAddressHandling device, MessageDialogHostViewModel host, MainViewModel mainViewModel)
		{
            Action<string> callback = 
                text =>
                {
                    if (text == device.DeviceAddress)
                    {
                        return;
                    }
                    host.ShowDialog(MessageDialogStyle.Empty, 
                                    "Changing IP address".Localize(), 
                                    string.Format("Please wait while the IP address of the selected device is changed to {0}.\nThis may take a while ...".Localize(), text));
                    // Captured right after ShowDialog so the finally block closes this wait dialog
                    // rather than whichever dialog is active later.
                    MessageDialogViewModel dialog = host.ActiveDialog;
                    System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        try
                                                        {
                                                            // Kept from before the change so IsModified reflects
                                                            // whether the device now reports a different
                                                            // address.
                                                            string oldIP = device.DeviceAddress;
                                                            device.ChangeDeviceAddress(text);
                                                            ObservableComposable.GetOrCreate((IComposable)device).SyncConfigurationProperties();
                                                            mainViewModel.IsModified = device.DeviceAddress != oldIP;
                                                        }
                                                        catch (ReflectionTypeLoadException e)
                                                        {
                                                            // Shows the message of the first loader exception,
                                                            // falling back to the exception's own message when
                                                            // the list is empty or that entry is null.
                                                            ErrorLogViewModel.Instance.AddError(string.Format("Changing IP address failed: {0}".Localize(), 
                                                                                                              e.LoaderExceptions.FirstOrDefault()?.Message ??
                                                                                                              e.Message), e);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            ErrorLogViewModel.Instance.AddError(string.Format("Changing IP address failed: {0}".Localize(), e.GetLocalizableMessage()), e);
                                                        }
                                                        finally
                                                        {
                                                            host.CloseDialog(dialog);
                                                        }
                                                    });
                };
			// The current address is the initial text and IPRegex constrains the input; the
			// callback receives the entered text.
			host.ShowTextInputDialog("Change device IP address".Localize(), 
                                     "Please enter the new IP address for the selected device".Localize(), 
                                     callback, 
                                     device.DeviceAddress, 
                                     1, 
                                     false, 
                                     IPRegex);
		}
	}
}
