using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CALREFEN;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.MCS600.Devices;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.GalmeDor;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Validation;
using CALREFEN.GalmeDor.ViewModels;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.WPF.ViewModels;
using Xunit;

namespace Robotics.Tests
{
	public class GalmeDorTests
	{
		/// <summary>
		/// The SMC pane's address entry is a required IP validator: text that does not parse is reported and the last
		/// valid address is kept; an empty entry is reported as missing.
		/// </summary>
		[Fact]
		public void IPValidator_RequiredEntry_ReportsBadTextAndKeepsLastAddress()
		{
			var entry = new IPValidator(true) { TextValue = "192.168.0.10" };
			Assert.Equal(string.Empty, entry["TextValue"]);

			entry.TextValue = "192.168.0.300";
			Assert.Equal("This is not a valid ip address", entry["TextValue"]);
			Assert.True(entry.HasError);
			Assert.Equal(IPAddress.Parse("192.168.0.10"), entry.Value);

			entry.TextValue = "";
			Assert.Equal("This _value is required", entry["TextValue"]);
		}

		/// <summary>
		/// The new menu asks each application's licence manager for the features of its template folders. In a debug
		/// build the manager reads the application's plain licence file from the working directory; one that lists no
		/// feature licenses nothing, so the menu falls back to the default templates.
		/// </summary>
		[Fact]
		public void GalmeDorLicenseManager_RefusesFeatureWithoutLicence()
		{
			var applicationName = "GalmeDorTests" + Guid.NewGuid().ToString("N");
			var licenseFile = Path.Combine(Environment.CurrentDirectory, applicationName + ".license");
			File.WriteAllText(licenseFile, "; no features\r\n");
			try
			{
				var manager = new GalmeDorLicenseManager(applicationName);

				Assert.False(manager.IsLicensed(new[] { "MI_OSS_GalmeDor", "1.0" }));
			}
			finally
			{
				File.Delete(licenseFile);
			}
		}

		/// <summary>
		/// The device info command asks for one entry when a device has several: a click only selects, the other entry
		/// is deselected, and OK is enabled only once an entry is chosen. (OK itself closes the dialog through the
		/// host's CloseDialog, which names WPF's Application and cannot be compiled here.)
		/// </summary>
		[Fact]
		public void SelectEntryDialog_SingleSelection_KeepsOneEntryAndEnablesOk()
		{
			var host = new MessageDialogHostViewModel();
			var entries = new List<SelectEntry> { new() { Name = "Module 1" }, new() { Name = "Module 2" } };
			SelectEntryDialogViewModel.Show(entries, (SelectEntry e) => { }, host, "Please select one entry");
			var content = (SelectEntryDialogContentViewModel)host.ActiveDialog.Content;

			Assert.False(content.OkCommand.CanExecute(null));
			content.Devices[0].SelectCommand.Execute(null);
			content.Devices[1].SelectCommand.Execute(null);
			content.Devices[1].SelectCommand.Execute(null);

			Assert.False(content.Devices[0].IsSelected);
			Assert.True(content.Devices[1].IsSelected);
			Assert.True(content.OkCommand.CanExecute(null));
		}

		/// <summary>
		/// Importing devices offers every device of the chosen configuration; a click toggles a device, so several
		/// can be chosen and one taken back.
		/// </summary>
		[Fact]
		public void SelectDevicesDialog_Import_TogglesEachDevice()
		{
			var host = new MessageDialogHostViewModel();
			var devices = new IDevice[] { new Mcs621SingleBeamDevice { Name = "A" }, new Mcs621SingleBeamDevice { Name = "B" } };
			SelectDevicesDialogViewModel.Show(devices, d => { }, host, "Please select the devices to import");
			var content = (SelectDevicesDialogContentViewModel)host.ActiveDialog.Content;

			foreach (var device in content.Devices)
				device.SelectCommand.Execute(null);
			content.Devices[0].SelectCommand.Execute(null);

			Assert.Equal(new[] { "B" }, content.Devices.Where(x => x.IsSelected).Select(x => x.Name));
			Assert.True(content.OkCommand.CanExecute(null));
		}

		/// <summary>
		/// The branding file beside the program maps licence features to the template folders the new menu offers
		/// ("features:folder;..."); a mapping without a folder makes the whole file fall back to the defaults, the
		/// mappings read before it included.
		/// </summary>
		[Fact]
		public void BrandingFile_MapsFeaturesToTemplateFolders_MalformedFileFallsBack()
		{
			var brandingFile = typeof(OmcSmcBrandingInfo).Assembly.Location.Replace(".dll", ".exe") + ".branding";
			try
			{
				File.WriteAllText(brandingFile, "[OMCBranding]\r\nNewActionFilterMode=all\r\nNewActionFeaturesToTemplatesSubdirectoryMappings=MI_A|1.0, MI_B|1.0:Pro;MI_C|2.0:Basic\r\n");
				var branding = new OmcSmcBrandingInfo(false);

				Assert.Equal(OmcSmcBrandingInfo.FilterMode.All, branding.NewActionFilterMode);
				Assert.Equal(new[] { "MI_A|1.0", "MI_B|1.0" }, branding.NewActionFeaturesToTemplatesSubdirectoryMappings[0].Item1);
				Assert.Equal("Basic", branding.NewActionFeaturesToTemplatesSubdirectoryMappings[1].Item2);

				File.WriteAllText(brandingFile, "[OMCBranding]\r\nDisplayNewConfiguration=false\r\nNewActionFeaturesToTemplatesSubdirectoryMappings=MI_A|1.0:Pro;MI_B|1.0\r\n");
				branding = new OmcSmcBrandingInfo(false);

				Assert.True(branding.DisplayNewConfiguration);
				Assert.Null(branding.NewActionFeaturesToTemplatesSubdirectoryMappings);
			}
			finally
			{
				File.Delete(brandingFile);
			}
		}
		/// <summary>
		/// New from a template, then Save As, through the manager the OMC menus call: the registered application's
		/// template (an equipment with a simulated spectrometer) is listed without branding, built, saved under the
		/// file name the save dialog gives once the lock is taken, and opened again with its device.
		/// </summary>
		[Fact]
		public void NewConfigurationFromTemplate_SaveAs_OpensAgainWithItsDevice()
		{
			Framework.Initialize();
			var root = Path.Combine(Path.GetTempPath(), "GalmeDorTests" + Guid.NewGuid().ToString("N"));
			var manager = new DriverApplicationManager(null, root);
			try
			{
				var application = manager.RegisterSpecificApplication(new ApplicationInfo("GalmeDorTests", "Tests", 1, 0, 0));
				var equipment = new Equipment { Name = "Line" };
				Equipment.AddDevice(equipment, (IDevice)manager.TypeProvider.GetType(ComposableKind.Device, DriverComposableFactory.SimCoronaVisNirSingleBeamType).Create(), true);
				manager.CalrefenConfigRepo.SaveTemplateSystemConfiguration(equipment.CreateStore(), application, new SystemConfigurationTemplateInfo { RelativeFile = "Simulated line.oscx" });

				var info = manager.GetRegisteredApplications().ActiveApplicationInfos.Single();
				var template = manager.GetSystemConfigurationTemplates(info, null).Single();
				var configuration = manager.LoadTemplateSystemConfiguration(info, template);
				manager.UnlockLockedSystemConfiguration();
				var fileName = Path.Combine(root, template.DisplayName + ".oscx");
				Assert.True(manager.TryLockSystemConfiguration(fileName));
				manager.SaveSystemConfigurationToFile(fileName, configuration);

				Assert.True(manager.TryLockSystemConfiguration(fileName));
				var opened = (IEquipment)manager.LoadSystemConfigurationFromFile(fileName, false);
				Assert.Equal("Simulated line", template.DisplayName);
				Assert.Equal("Line", opened.Name);
				Assert.IsType<SimCoronaVisNirSingleBeamDevice>(Assert.Single(opened.Devices));
			}
			finally
			{
				manager.UnlockLockedSystemConfiguration();
				Directory.Delete(root, true);
			}
		}
		/// <summary>
		/// In SMC mode the new menu builds an equipment from the template: a template that holds only a device gives
		/// nothing to load, one that holds neither an equipment nor a device is refused.
		/// </summary>
		[Fact]
		public void NewEquipmentFromTemplate_Smc_RefusesTemplateWithoutEquipment()
		{
			Framework.Initialize();
			var root = Path.Combine(Path.GetTempPath(), "GalmeDorTests" + Guid.NewGuid().ToString("N"));
			var manager = new DriverApplicationManager(null, root);
			try
			{
				var application = manager.RegisterSpecificApplication(new ApplicationInfo("GalmeDorTests", "Tests", 1, 0, 0));
				var device = (IDevice)manager.TypeProvider.GetType(ComposableKind.Device, DriverComposableFactory.SimCoronaVisNirSingleBeamType).Create();
				var template = new SystemConfigurationTemplateInfo { RelativeFile = "Device.oscx" };
				manager.CalrefenConfigRepo.SaveTemplateSystemConfiguration(device.CreateStore(), application, template);
				Assert.Null(manager.LoadTemplateEquipment(application, template));

				Equipment.AddDevice(new Equipment(), device, true);
				manager.CalrefenConfigRepo.SaveTemplateSystemConfiguration(device.GetChildComponents().First().CreateStore(), application, template);
				var error = Assert.Throws<ComposableBuilderException>(() => manager.LoadTemplateEquipment(application, template));
				Assert.Contains("No Equipment configured", error.Message);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
