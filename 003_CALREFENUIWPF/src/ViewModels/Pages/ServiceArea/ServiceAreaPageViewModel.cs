/*
 * Builds the service area page, where a list of diagnostic sections drives a details pane. The
 * constructor adds a Summary section and then one section per self-test category. Selecting a
 * section makes it the Details and puts its global commands into the header command bar. On
 * activation every section refreshes, the FAT_TEST section is shown only to the Support user or
 * under a debugger, and a 500 ms timer keeps updating the shown details until deactivation. Three
 * item view models copy fields of specific diagnostic case types into notifying properties on
 * Update.
 */
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Interface;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using UserInterface = CALREFEN.Toolkit.UserInterface;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Result;
using System;
using System.Diagnostics;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class ServiceAreaPageViewModel : HeaderedPageViewModelBase
{
	public IInformationProvider InformationProvider
	{get;}

	public IConfigurationProvider ConfigurationProvider
	{get;}
	
	public IControlProvider ControlProvider
	{get;}

	public MessageDialogHostViewModel DialogHost
	{get;}

	public SimpleListBoxViewModel Sections
	{get;}

	private ServiceAreaPageSectionDetailsViewModelBase _details;
	public ServiceAreaPageSectionDetailsViewModelBase Details
	{
		get => this._details;
		set
		{
			// Reference comparison skips the notification when the same details object is assigned
			// again.
			if (value == this._details)
				return;
			this._details = value;
			this.OnPropertyChanged(nameof(this.Details));
		}
	}

	public RelayCommand ToggleInternalTestsVisibilityCommand
	{get;}

	public void ToggleInternalTestsVisibility()
	{
		// A section is identified by the category of its first diagnostic case, here
		// InternalTestsCategory.
		SimpleListBoxItemViewModel internalTestsItem = this.Sections.Items
		  .Where(x => x.Value is DiagnosticCasesDetailsViewModel)
		  .Where(x => ((DiagnosticCasesDetailsViewModel)x.Value).DiagnosticCases.Items.First().Model.Category == "InternalTestsCategory")
		  .FirstOrDefault();
		if (internalTestsItem is not null)
		{
			internalTestsItem.IsVisible = !internalTestsItem.IsVisible;
			// Showing the section selects it, and hiding it moves the selection back to the first
			// section (Summary), so a hidden section is never left selected.
			this.Sections.SelectedItem = internalTestsItem.IsVisible is true ? internalTestsItem : this.Sections.Items.First();
		}
	}

	public ServiceAreaPageViewModel(IInformationProvider informationProvider, IConfigurationProvider configurationProvider, IControlProvider controlProvider, MessageDialogHostViewModel dialogHost)
	{
		this.InformationProvider = informationProvider;
		this.ConfigurationProvider = configurationProvider;
		this.ControlProvider = controlProvider;
		this.DialogHost = dialogHost;

		this.Sections = new SimpleListBoxViewModel()
		{
			Items = new UIObservableCollection<SimpleListBoxItemViewModel>()
			{
				new SimpleListBoxItemViewModel
				{
					// Summary is always the first section; its cases come from the provider
					// through the delegate rather than a fixed list.
					Header = new LazyLocalizationString("Summary".ToLocalizableText()),
					Value = new DiagnosticCasesDetailsViewModel(this, ip => ip.GetSystemSummaryEntries())
				}
			}
		};

		// A null category is grouped under the empty key and shown as "Self Test". The
		// InternalTestsCategory section starts hidden.
		foreach (var diagnosticCase in informationProvider.GetSystemSelfTestEntries()
		  .GroupBy(dt => dt.Category ?? string.Empty)
		  .ToDictionary(gr => gr.Key, gr => gr.ToList()))
			this.Sections.Items.Add(new ()
			{
				Header = new LazyLocalizationString((string.IsNullOrEmpty(diagnosticCase.Key) ? "Self Test" : diagnosticCase.Key).ToLocalizableText()),
				Value = new DiagnosticCasesDetailsViewModel(this, ip => new DiagnosticCaseCollection(diagnosticCase.Value)),
				IsVisible = diagnosticCase.Key is not "InternalTestsCategory"
			});
		// Subscribing before the first selection lets that assignment fill Details and the command
		// bar.
		this.Sections.SelectedItemChanged += this.OnSectionsSelectedItemChanged;
		this.Sections.SelectedItem = this.Sections.Items.First();

		this.Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>()
		{
			new PageHeaderNavigationBarHomeItemViewModel(),
			new PageHeaderNavigationBarItemViewModel
			{
				Label = "ServiceArea".ToLocalizableText(),
				IsEnabled = false
			}
		};

		this.ToggleInternalTestsVisibilityCommand = new RelayCommand(ToggleInternalTestsVisibility);
	}

	private void OnSectionsSelectedItemChanged(object sender, EventArgs e)
	{
		// A section whose value is not a details view model gives null Details and leaves the
		// command bar unchanged.
		this.Details = this.Sections.SelectedItem?.Value as ServiceAreaPageSectionDetailsViewModelBase;
		if (this.Details is not null)
			this.Header.CommandBar.Items = this.Details.GlobalCommands;
	}

	public override void OnBeforeActivate(FrameNavigationArgs args)
	{
		foreach (ServiceAreaPageSectionDetailsViewModelBase x in this.Sections.Items.Select(x => x.Value).OfType<ServiceAreaPageSectionDetailsViewModelBase>())
			x.UpdateOnActivate();

		// The FAT_TEST section shows only for the authenticated user named Support or when a
		// debugger is attached.
		var showInternalTests = UACRelayCommand.AuthenticatedUser?.Name == "Support" || Debugger.IsAttached;

		var internalTestsItem = this.Sections.Items
		  .Where(x => x.Value is DiagnosticCasesDetailsViewModel)
		  .Where(x => ((DiagnosticCasesDetailsViewModel)x.Value).DiagnosticCases.Items.First().Model.Category == "FAT_TEST")
		  .FirstOrDefault();
		if (internalTestsItem is not null)
		{
			internalTestsItem.IsVisible = showInternalTests;
			// If the section being hidden is selected, the selection falls back to the first
			// section.
			if (this.Sections.SelectedItem == internalTestsItem && !internalTestsItem.IsVisible)
				this.Sections.SelectedItem = this.Sections.Items.First();
		}

		// A new timer is created on every activation and calls OnUpdateTimerElapsed every 500 ms.
		this._updateTimer = new(TimeSpan.FromMilliseconds(500), this.OnUpdateTimerElapsed) {IsEnabled = true};
	}

	private Common.Utility.IntervalActionHelper _updateTimer;
	private void OnUpdateTimerElapsed()
	{
		this.Details?.UpdateOnTimerElapsed();
	}

	public override void OnDeactivate(FrameNavigationArgs args)
	{
		// The timer from OnBeforeActivate is stopped and dropped, so the next activation starts a
		// fresh one.
		this._updateTimer.Finish(false);
		this._updateTimer = null;
	}

	public override string NavigateToNameKey => "ServiceArea";
}

public class SimpleDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
{
	private LazyLocalizationString _information;
	public LazyLocalizationString Information
	{
		get => this._information;
		set
		{
			if (value == this._information)
				return;
			this._information = value;
			this.OnPropertyChanged(nameof(this.Information));
		}
	}

	private CheckListEntryListViewModel _entries;
	public CheckListEntryListViewModel Entries
	{
		get => this._entries;
		set
		{
			if (value == this._entries)
				return;
			this._entries = value;
			this.OnPropertyChanged(nameof(this.Entries));
		}
	}

	public SimpleDiagnosticCaseListItemViewModel(SimpleDiagnosticCase model) : base(model)
	{
	}

	public override void Update(DiagnosticCase model)
	{
		base.Update(model);

		var m = (SimpleDiagnosticCase)model;
		// Empty or null information gives null instead of an empty localized string.
		this.Information = string.IsNullOrEmpty(m.Information) ? null : new (m.Information);
		this.Entries = m.Entries is not null ? new(m.Entries) : null;
	}
}

public class SystemInformationDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
{
	private string _systemInformation;
	public string SystemInformation
	{
		get => this._systemInformation;
		set
		{
			if (value == this._systemInformation)
				return;
			this._systemInformation = value;
			this.OnPropertyChanged(nameof(this.SystemInformation));
		}
	}

	public SystemInformationDiagnosticCaseListItemViewModel(SystemInformationDiagnosticCase model) : base(model)
	{
	}

	public override void Update(DiagnosticCase model)
	{
		base.Update(model);

		var m = (SystemInformationDiagnosticCase)model;
		// The text is trimmed and split on CR and LF characters with empty pieces dropped, and at
		// most eight lines are kept. For example, "a\r\n\r\nb" becomes "a" and "b" on two lines.
		this.SystemInformation = m.SystemInformation is not null ? string.Join(Environment.NewLine, m.SystemInformation.Trim().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Take(8)) : null;
	}
}

public class UsedConfigurationInfoDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
{
	private string _fileName;
	public string FileName
	{
		get => this._fileName;
		set
		{
			if (value == this._fileName)
				return;
			this._fileName = value;
			this.OnPropertyChanged(nameof(this.FileName));
		}
	}

	public UsedConfigurationInfoDiagnosticCaseListItemViewModel(UsedConfigurationInfoDiagnosticCase model) : base(model)
	{
	}

	public override void Update(DiagnosticCase model)
	{
		base.Update(model);

		var m = (UsedConfigurationInfoDiagnosticCase)model;
		// Copies the model's file name, and the setter notifies only when the value differs.
		this.FileName = m.FileName;
	}
}
