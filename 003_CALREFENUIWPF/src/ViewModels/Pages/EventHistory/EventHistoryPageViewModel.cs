/*
 * Page model for the event history page. It creates an event list bound to the given provider and
 * dialog host, and fills the page header with a home link, a disabled breadcrumb label and two
 * command buttons that forward to the list's acknowledge-all and save-all commands. The list's
 * polling follows the page lifecycle.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class EventHistoryPageViewModel : HeaderedPageViewModelBase
{
	public EventListViewModel Events
	{
		get;
		set;
	}

	public EventHistoryPageViewModel(ISystemInformationProvider model, MessageDialogHostViewModel dialogHost, string? acknowledgeUserActionId = null)
	{
		Events = new EventListViewModel(acknowledgeUserActionId)
		{
			Model = model,
			DialogHost = dialogHost,
		};

		Header.NavigationBar.Items =
		[
			new PageHeaderNavigationBarHomeItemViewModel(),
			new PageHeaderNavigationBarItemViewModel
			{
				Label = "EventHistory".ToLocalizableText(),
				IsEnabled = false
			},
		];

		Header.CommandBar.Items =
		[
			new PageHeaderCommandBarItemViewModel
			{
				LabelKey = "Acknowledge All",
				IconKey = "EventHistoryAcknowledgeAllIcon",
				Command = Events.AcknowledgeAllCommand
			},
			new PageHeaderCommandBarItemViewModel
			{
				LabelKey = "Save All",
				IconKey = "SaveAllIcon",
				Command = Events.SaveAllCommand
			},
		];
	}

	/// <summary>
	/// Auto-update is switched on before the page is shown and off when it is left, so the list
	/// polls the provider only while this page is active.
	/// </summary>
	public override void OnBeforeActivate(FrameNavigationArgs args)
	{
		Events.IsAutoUpdateEnabled = true;
	}

	public override void OnDeactivate(FrameNavigationArgs args)
	{
		Events.IsAutoUpdateEnabled = false;
	}

	public override string NavigateToNameKey => "EventHistory";
}
