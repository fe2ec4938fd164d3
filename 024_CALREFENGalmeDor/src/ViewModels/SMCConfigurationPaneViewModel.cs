using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.UI;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.Validation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
	public class SMCConfigurationPaneViewModel : MainPaneViewModel
	{
		#region Commands

		public static readonly RoutedCommand ShowRenameDialogCommand =
			new RoutedCommand("ShowRenameDialog", typeof(SMCConfigurationPaneViewModel));

		public static readonly RoutedCommand ShowSettingsDialogCommand =
			new RoutedCommand("ShowSettingsDialog", typeof(SMCConfigurationPaneViewModel));

		public static readonly RoutedCommand ScanDevicesCommand =
			new RoutedCommand("ScanDevices", typeof(SMCConfigurationPaneViewModel));

		public static readonly RoutedCommand EnableDeviceCommand =
			new RoutedCommand("EnableDevice", typeof(SMCConfigurationPaneViewModel));

		public static readonly RoutedCommand DisableDeviceCommand =
			new RoutedCommand("DisableDevice", typeof(SMCConfigurationPaneViewModel));

		#endregion

		public readonly ObservableCollection<string> AvailableDevices = new ObservableCollection<string>();

		public DeviceListViewModel Devices { get; private set; }

		public ExtendDevicePopupMenuViewModel ExtendDeviceMenu { get; private set; }

		public PropertyGridViewModel PropertyGrid { get; private set; }

		public ICommand RemoveDeviceCommand { get; private set; }

		/// <summary>
		/// Expects a selected device; the command guard (RemoveDeviceCanExecute) ensures this. Only
		/// the first parent is taken, and it is unlinked first; any further parents are handled by
		/// the loop below.
		/// </summary>
		private void RemoveDevice()
		{
			DeviceViewModel deviceVM = this.Devices.SelectedItem;

			// Note: At this place, the parent might not have to device removed as a child.
			//       Even though the treeview will assume that the parent will have to device removed as a child.
			//       The following piece of code deals with this issue.
			//       (Found is an issue with the Protocol section when the driver has multiple protocols) 

			ObservableComposable parent = ObservableComposable.GetOrCreate(deviceVM.ObservableComposable.Composable.ParentComponents.Values.First());
			ObservableComposable child = deviceVM.ObservableComposable;

			// Remove parent --> child connection
			parent.RemoveLink(child);

			// When removing a device, all other parents are also reset/removed
			if (child.Composable is IDevice)
			{
				// The ToList/ToArray snapshots matter because RemoveLink changes these same
				// collections while they are being walked.
				foreach (ObservableComposable sub in child.ChildComponents.ToList())
				{
					foreach (ObservableComposable newParent in
						sub.Composable.ParentComponents.Values.Select(ObservableComposable.GetOrCreate).ToArray())
					{
						newParent.RemoveLink(sub);
					}
				}
			}

			// Remove child --> parent connections
			foreach (ObservableComposable newParent in
				child.Composable.ParentComponents.Values.Select(ObservableComposable.GetOrCreate).ToArray())
			{
				newParent.RemoveLink(child);
			}

			// The device is deselected before it leaves the list, so the selection change does not
			// point at a removed item.
			deviceVM.IsSelected = false;
			this.Devices.Remove(deviceVM);

			IsModified = true;
		}

		#region Execute-Can methods

		private bool RemoveDeviceCanExecute()
		{
			return this.Devices.SelectedItem != null && IsEditable && HasTopEquipment;
		}

		#endregion

		/// <summary>
		/// Gets/Sets the utilities.
		/// </summary>
		public ComposableUtilities Utilities
		{
			get { return _utilities; }
			set
			{
				// Changing Utilities rebuilds the device list only when the new value is non-null;
				// setting it to null keeps the old list.
				if (value == _utilities) return;

				_utilities = value;
				if (_utilities != null)
					GenerateAvailableDevices();
				OnPropertyChanged("Utilities");
			}
		}

		/// <summary>
		/// Gets/Sets whether the configuration is editable or not.
		/// </summary>
		public bool IsEditable
		{
			get { return _isEditable; }
			set
			{
				if (value == _isEditable) return;

				_isEditable = value;
				OnPropertyChanged("IsEditable");
			}
		}

		public NewMenuViewModel NewMenu { get; private set; }

		public AddDevicePopupViewModel AddMenu { get; private set; }

		public OpenMenuViewModel OpenMenu { get; private set; }

		public OpenRecentMenuViewModel OpenRecentMenu { get; private set; }

		public SaveMenuViewModel SaveMenu { get; private set; }

		public bool HasTopEquipment
		{
			get
			{
				return this._hasTopEquipment;
			}
			set
			{
				if (value == _hasTopEquipment) return;
				this._hasTopEquipment = value;
				this.OnPropertyChanged("HasTopEquipment");
				// Remove's availability depends on HasTopEquipment, so the command state must be
				// refreshed here and in Main.
				UpdateCommands();
				Main.UpdateCommands();
			}
		}

		public IPValidator CurrentIPAddress
		{
			get
			{
				return _currentIPAddress;
			}
			set
			{
				_currentIPAddress = value;
				this.OnPropertyChanged("CurrentIPAddress");
			}
		}

		public bool HasValidConfiguration
		{
			get
			{
				return this._hasValidConfiguration;
			}
			set
			{
				this._hasValidConfiguration = value;
				this.OnPropertyChanged("HasValidConfiguration");
			}
		}

		public StringValidator CurrentDeviceName
		{
			get
			{
				return _currentDeviceName;
			}
			set
			{
				_currentDeviceName = value;
				this.OnPropertyChanged("CurrentDeviceName");
			}
		}

		public string CurrentDeviceType
		{
			get { return _currentDeviceType; }
			set
			{
				_currentDeviceType = value;
				this.OnPropertyChanged("CurrentDeviceType");
			}
		}

		public string CurrentDeviceDetails
		{
			get { return _currentDeviceDetails; }
			set
			{
				_currentDeviceDetails = value;
				this.OnPropertyChanged("CurrentDeviceDetails");
			}
		}

		public bool UpdateName
		{
			get { return _updateName; }
			set
			{
				this._updateName = value;
				this.OnPropertyChanged("UpdateName");
			}
		}

		/// <summary>
		/// Clearing the pane's modified flag also clears each device's own flag. Setting the pane's
		/// flag to true leaves the devices unchanged.
		/// </summary>
		protected override void OnIsModifiedChanged()
		{
			if (!IsModified)
				foreach (var d in Devices.GetDevicesAsArray())
					d.IsModified = false;
		}

		private CALREFEN.GalmeDor.Validation.IPValidator _currentIPAddress = new IPValidator(true);

		private StringValidator _currentDeviceName = new StringValidator(true);

		private string _currentDeviceType = string.Empty;

		private string _currentDeviceDetails = String.Empty;

		private bool _hasValidConfiguration = true;

		private bool _hasTopEquipment;

		private bool _updateName;

		private bool _isEditable = true;

		private ObservableComposable _root;

		#region Device availability indication

		private readonly System.Threading.Timer _availabilityTimer;

		private bool _availabilityActive;

		#endregion

		private ComposableUtilities _utilities;

		private PropertyBinding[] _bindings;

		private PropertyChangedReactor<bool> _equipmentChangedReactor;
		public SMCConfigurationPaneViewModel(MainViewModel mainViewModel)
			: base(mainViewModel)
		{
			Devices = new DeviceListViewModel(this) { IsEditable = false };
			Devices.SelectedItemChanged += this.OnDevicesSelectedItemChanged;
			PropertyGrid = new PropertyGridViewModel();

			NewMenu = new NewMenuViewModel(Main);
			OpenMenu = new OpenMenuViewModel(Main);
			OpenRecentMenu = new OpenRecentMenuViewModel(Main);
			SaveMenu = new SaveMenuViewModel(Main);
			AddMenu = new AddDevicePopupViewModel(Main, this);
			ExtendDeviceMenu = new ExtendDevicePopupMenuViewModel(Main);

			RemoveDeviceCommand = new RelayCommand(RemoveDevice, RemoveDeviceCanExecute);

			_bindings = new PropertyBinding[]
				{
					new PropertyBinding(Main, "Equipment.IsInitialized", this, "IsEditable", BindingMode.OneWay,
						InvertBooleanConverter.Instance),
				};

			_equipmentChangedReactor = new PropertyChangedReactor<bool>(this, "Main.Equipment.IsInitialized",
				(p, ov, nv) =>
				{
					Console.WriteLine("IsInitialized Changed " + nv);
				});



			// Created without a due time, so it stays idle until OnLoaded arms it.
			_availabilityTimer = new System.Threading.Timer(OnAvailabilityTimerElapsed);
		}

		private void OnDevicesSelectedItemChanged(object sender, EventArgs e)
		{
			AttachPropertyGrid(this.Devices.SelectedItem);

			UpdateCommands();
			Main.UpdateCommands();
		}

		/// <summary>
		/// Gathers a list of all available devices to be added and sorts them.
		/// </summary>
		public void GenerateAvailableDevices()
		{
			IComposableType[] types;

			// Get branding types that is to be included in SMC
			if (MainViewModel.Instance.OmcSmcBrandingInfo != null)
				types = ComposableKind.Driver.GetTypes(Utilities.Builder, MainViewModel.Instance.OmcSmcBrandingInfo.ComposableTypeIncludeFilter?.ToArray(), MainViewModel.Instance.OmcSmcBrandingInfo.ComposableTypeExcludeFilter?.ToArray());
			else
				types = ComposableKind.Driver.GetTypes(Utilities.Builder);

			// Only appears in service mode
			if (!(App.ServiceMode))
				types = types.Where(x => (!x.ServiceModeOnly)).ToArray();

			// remove "Spectrometer.Profiled" being shown in the "New Device" menu
			List<IComposableType> types2 = types.Where(d => d.Name.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)[0] == "Spectrometer").Where(d => d.Name != "Spectrometer.Profiled").Where(c => c.Name != "Spectrometer.Customized").ToList();

			AvailableDevices.Clear();

			foreach (IComposableType t in types2)
				AvailableDevices.Add(t.Name);

			// The add popup reads AvailableDevices, so it is refreshed only after the list is
			// fully rebuilt.
			AddMenu.Update();
		}

		/// <summary>
		/// The device is created only once the name dialog closes, by DoAdd with the entered name.
		/// Names of existing drivers are passed to the dialog as excluded names.
		/// </summary>
		public void AddDevice(string deviceType)
		{
			Action<string> closedAction = text => // Text = device name
			{
				DoAdd(text, deviceType);
			};

			var deviceInfo = new DeviceInfo(deviceType, Utilities.Builder);

			var templateName = deviceInfo.DisplayName.Localize();
			var existingNames = Utilities.Store.GetAllChildComponents().Where(x => x.ComposableKind == ComposableKind.Driver).Select(x => x.Name);

			Main.MessageDialogHost.ShowAddNewNameInputDialog(null, "Add Template".Localize(), "Enter base name for the composables in the template".Localize(), closedAction, templateName, existingNames, priority: DialogPriority.Normal, behavior: DialogBehavior.ModalCancel);
		}

		/// <summary>
		/// Uses _root, which OnRootChanged sets; the Add command relies on a top-level equipment
		/// being present.
		/// </summary>
		private void DoAdd(string name, string deviceType)
		{
			// OC with template as his composable
			ObservableComposable newOC = ObservableComposable.GetOrCreate(Utilities.Builder.GetType(ComposableKind.Driver, deviceType).Create());
			// The new device is linked under the root before its children are created and renamed,
			// so those steps run on a component that is already in the tree.
			_root.AddLink(newOC);

			if (newOC.Composable is ISubComponentCreator creator)
			{
				creator.CreateChildComponents();

				// Make sure that possible child components are synchronized with the GUI.
				newOC.SyncChildComponents(false);
			}

			// Set base name (number of children components automatically added in Rename)
			newOC.RenameComposite(name);

			var newDeviceVM = new DeviceViewModel(newOC);
			this.Devices.Add(newDeviceVM, true);

			IsModified = true;
		}

		/// <summary>
		/// Runs on a thread-pool thread. Each pass checks every listed device once, then re-arms
		/// itself for a single shot 5000 ms later, so passes never overlap and the next one starts
		/// only after this one ends.
		/// </summary>
		private void OnAvailabilityTimerElapsed(object state)
		{
			// The timer object is also the lock used by OnLoaded and OnCleanup, so stopping or
			// starting the timer cannot interleave with a running pass.
			lock (this._availabilityTimer)
			{
				try
				{
					// Update availability of all devices
					foreach (var item in this.Devices.GetDevicesAsArray())
					{
						// A failing device is skipped so the remaining devices still get checked
						// in the same pass.
						try
						{
							// Every listed device is cast to IDevice; if that cast fails, the
							// catch below skips the device.
							var wasAvailable = ((IDevice)item.ObservableComposable.Composable).IsAvailable;
							((IDevice)item.ObservableComposable.Composable).UpdateAvailability();
							var isAvailable = ((IDevice)item.ObservableComposable.Composable).IsAvailable;

							// update the TreeView only when state is changed
							if (wasAvailable != isAvailable)
							{
								// Writing only on a change avoids refreshing the tree every 5
								// seconds when nothing moved.
								item.IsAvailable = isAvailable;
							}
						}
						catch
						{ }
					}
				}
				catch (NullReferenceException) { }
				finally
				{
					// Restart the timer
					if (this._availabilityActive)
						this._availabilityTimer.Change(5000, -1);
				}
			}
		}

		#region Overrides

		/// <summary>
		/// Rebuilds the device list for a new root. With top-level equipment, the new root itself
		/// is used. Otherwise the first IEquipment found in the tree is used read-only, and if none
		/// is found the configuration is marked invalid.
		/// </summary>
		internal override void OnRootChanged(ObservableComposable oldRoot, ObservableComposable newRoot)
		{
			this._root = null;
			Main.IsModified = false;
			HasValidConfiguration = true;

			// ReSharper disable UseObjectOrCollectionInitializer
			// Clear current logical devices container
			this.Devices.Reset();

			// Is current equipment top level
			HasTopEquipment = Main.ApplicationManager.IsEquipmentTopLevel;

			// Make logical devices container editable
			this.Devices.IsEditable = HasTopEquipment;

			if (HasTopEquipment)
			{
				this._root = newRoot;
			}
			// Show message if equipment is not the top level
			else
			{
				// Show the dialog box when its message queue is running. It happens to
				// be when this ViewModel is constructed.
				Action showMessageBox = () => Main.MessageDialogHost.ShowDialog(MessageDialogStyle.Default,
								"MessagePartialModification".Localize(), "MessageUseCALREFENForChanges".Localize(),
								new MessageDialogButtonViewModel("OK".Localize(), true, true)
				);

				// Queued at Loaded priority so the dialog shows only once the message loop is
				// running; calling it directly during construction would be too early.
				Dispatcher.CurrentDispatcher.BeginInvoke(showMessageBox, DispatcherPriority.Loaded);

				// Search for an equipment composable as top level
				var equipmentRoots = SearchComposable<IEquipment>(newRoot, true, false);
				if (equipmentRoots.Count > 0)
					// Set _root to the existing equipment
					this._root = equipmentRoots[0];
				else
					HasValidConfiguration = false;
			}

			// Did we find a valid _root
			if (this._root != null)
			{
				// Search for devices from _root
				var subComponents = SearchComposable<IDevice>(this._root, false, true);

				// Only devices whose type starts with the "Spectrometer" segment are listed; other
				// devices under the root are ignored.
				foreach (var device in subComponents.Where(d => d.Composable.ComposableType.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)[0] == "Spectrometer").ToList())
					this.Devices.Add(new DeviceViewModel(device), false);
			}

			this.Devices.SelectFirstOrDefault();

			// Show a message that the configuration is not valid
			if (!HasValidConfiguration)
			{
				// Show the dialog box when its message queue is running. It happens to
				// be when this ViewModel is constructed.
				Action showMessageBox = () => Main.MessageDialogHost.ShowDialog(MessageDialogStyle.Default,
								"MessageUserInformation".Localize(), "MessageConfigurationNotValid".Localize(),
								new MessageDialogButtonViewModel("OK".Localize(), true, true)
				);

				Dispatcher.CurrentDispatcher.BeginInvoke(showMessageBox, DispatcherPriority.Loaded);
			}
			// ReSharper restore UseObjectOrCollectionInitializer
		}

		internal override void OnLoaded()
		{
			lock (_availabilityTimer)
			{
				// One-shot period (-1): the callback re-arms itself, giving 5 s between the end of
				// one pass and the start of the next.
				_availabilityActive = true;
				_availabilityTimer.Change(5000, -1);
			}
		}

		internal override void OnCleanup()
		{
			lock (_availabilityTimer)
			{
				// Both values -1 stop the timer. A pass already running still finishes, but its
				// finally block no longer restarts the timer.
				_availabilityActive = false;
				_availabilityTimer.Change(-1, -1);
			}
		}

		#endregion

		/// <summary>
		/// Depth-first search. breakOnFound stops at the first branch that yields any match.
		/// noRecursionOnFound keeps a match but does not search below it. A null root returns an
		/// empty list.
		/// </summary>
		private List<ObservableComposable> SearchComposable<T>(ObservableComposable root, bool breakOnFound, bool noRecursionOnFound = false) where T : class
		{
			bool found = false;
			var composables = new List<ObservableComposable>();

			if (root == null) return composables;

			if (root.Composable is T)
			{
				composables.Add(root);
				found = true;
				if (noRecursionOnFound) return composables;
			}

			if (!(breakOnFound && found))
			{
				foreach (var res in root.ChildComponents.Select(child => SearchComposable<T>(child, breakOnFound, noRecursionOnFound)))
				{
					composables.AddRange(res);
					if (composables.Count > 0 && breakOnFound)
						break;
				}
			}

			return composables;
		}

		public void AttachPropertyGrid(DeviceViewModel item)
		{
			// A null item clears the type, details and grid. The display name takes priority over
			// the raw type name when looking up the device info.
			string compDispName = item?.ObservableComposable.Composable?.ComposableDisplayName;
			string compType = item?.ObservableComposable.Composable?.ComposableType;

			string typeName = !String.IsNullOrEmpty(compDispName) ? compDispName : compType;

			if (!String.IsNullOrEmpty(typeName))
			{
				var mInfo = new DeviceInfo(typeName, Utilities.Builder);
				CurrentDeviceType = mInfo.DisplayCategory.Localize();
				CurrentDeviceDetails = mInfo.DeviceDetail.Localize();
			}
			else
			{
				CurrentDeviceType = string.Empty;
				CurrentDeviceDetails = String.Empty;
			}

			// Setting the provider to null first makes the grid reload even when the same provider
			// is assigned again.
			PropertyGrid.Provider = null; // Le reset
			PropertyGrid.Provider = item?.ObservableComposable.ConfigurationPropertiesProvider;
		}

		public void Localize()
		{
			this.AddMenu.Localize();
			AttachPropertyGrid(this.Devices.SelectedItem);
		}
	}
}
#pragma warning restore 0618
