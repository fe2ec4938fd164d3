/*
 * Presents one system event as a row of the event list. It caches the localized texts derived from
 * the event, tracks whether the event has been acknowledged, and offers commands to save the event
 * to a file, acknowledge it, and expand or collapse the row. Acknowledging goes through the owning
 * list's provider. The row then rereads its state from its event and asks the list to refilter
 * when only unacknowledged events are shown. The list calls Update when a newer copy of the same
 * event arrives, and everything is refreshed from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.UAC;
using Clipboard = System.Windows.Forms.Clipboard;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

using EventHistory = CALREFEN.Toolkit.EventHistory;
using Math = System.Math;

public class EventListItemViewModel : ViewModelBase
{
	private string? _title;
	private string? _message;
	private string? _category;
	private bool _isAcknowledged;
	private string? _acknowledgeInfo;
	private bool _isExpanded;
	private string? _typeAsText;
	private string? _timeStampAsText;

	public SystemEvent Model { get; private set; }

	public EventListViewModel List { get; private set; }

	public DateTime TimeStamp => Model.TimeStamp;

	public LogLevel Type => Model.Type;

	public string? Title
	{
		get => _title;
		private set
		{
			if (value == _title)
				return;
			_title = value;
			OnPropertyChanged();
		}
	}

	public string? Message
	{
		get => _message;
		private set
		{
			if (value == _message)
				return;
			_message = value;
			OnPropertyChanged();
		}
	}

	public string? Category
	{
		get => _category;
		private set
		{
			if (value == _category)
				return;
			_category = value;
			OnPropertyChanged();
		}
	}

	public bool NeedsAcknowledge => Model.NeedsAcknowledge;

	public bool IsAcknowledged
	{
		get => _isAcknowledged;
		set
		{
			if (value == _isAcknowledged)
				return;

			_isAcknowledged = value;
			OnPropertyChanged();
			// AwaitsAcknowledge is derived from this flag, so its change is announced as well. The
			// acknowledge command's can-execute result also depends on the flag, so the command is
			// re-evaluated.
			OnPropertyChanged(nameof(AwaitsAcknowledge));

			UpdateText();
			UpdateCommands(AcknowledgeCommand);
		}
	}

	public string? AcknowledgeInfo
	{
		get => _acknowledgeInfo;
		set
		{
			if (value == _acknowledgeInfo)
				return;
			_acknowledgeInfo = value;
			OnPropertyChanged();
		}
	}

	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			if (value == _isExpanded)
				return;
			_isExpanded = value;
			OnPropertyChanged();
		}
	}

	public ICommand SaveCommand { get; private set; }

	private void Save()
	{
		var now = CalrefenDateTime.Now;
		var datePart = now.ToString("yyyyMMdd_HHmmss");

		// The file name keeps at most the first 30 characters of the title, with invalid path
		// characters replaced by underscores. For example, a 45-character title is cut to 30
		// characters first. A null or empty title falls back to "System Event".
		var title = !string.IsNullOrEmpty(Title) ? FileSystemUtility.RemoveInvalidFilePathCharacters(Title[..Math.Min(Title.Length, 30)], "_") : "System Event";

		var dialog = new System.Windows.Forms.SaveFileDialog
		{
			FileName = datePart + " " + title,
			DefaultExt = ".oehx",
			Filter = "CALREFEN Event History Files|*.oehx|All Files|*.*".Localize(),
		};

		if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			EventHistory.Save(Model, dialog.FileName);
	}

	public ICommand AcknowledgeCommand { get; private set; }

	/// <summary>
	/// With a dialog host, the user is asked for a comment and the overload below runs as the
	/// dialog's callback. Without one, the event is acknowledged at once with no comment.
	/// </summary>
	private void Acknowledge()
	{
		if (List.DialogHost != null)
		{
			List.DialogHost.ShowTextInputDialog(
				MessageDialogCommonSymbol.Acknowledge,
				"AcknowledgeAction".Localize(),
				"You are about to acknowledge a system event. You can enter a comment here now.".Localize(),
				Acknowledge);
		}
		else
			Acknowledge(null);
	}

	private void Acknowledge(string? comment)
	{
		List.Model.AcknowledgeSystemEvent(Model.UniqueID, comment);

		// The displayed state is reread from Model rather than set to true directly.
		UpdateIsAcknowledged();

		// With the awaits-acknowledge filter active, this row must now drop out of the view, so
		// the list refilters.
		if (List.AwaitsAcknowledgeFilter)
			List.RefreshItemsView();
	}

	private bool AcknowledeCanExecute()
	{
		return NeedsAcknowledge &&
			   !IsAcknowledged;
	}

	public ICommand ToggleIsExpandedCommand { get; private set; }

	private void ToggleIsExpanded()
	{
		IsExpanded = !IsExpanded;
	}

	public string? TypeAsText
	{
		get => _typeAsText;
		private set
		{
			if (value == _typeAsText)
				return;
			_typeAsText = value;
			OnPropertyChanged();
		}
	}

	public string? TimeStampAsText
	{
		get => _timeStampAsText;
		private set
		{
			if (value == _timeStampAsText)
				return;
			_timeStampAsText = value;
			OnPropertyChanged();
		}
	}

	public bool AwaitsAcknowledge => NeedsAcknowledge && !IsAcknowledged;

	public EventListItemViewModel(SystemEvent model, EventListViewModel list, string? acknowledgeUserActionId)
	{
		Model = model;
		List = list;

		// The backing field is set directly, so no change notification or command update fires
		// before the commands below exist.
		_isAcknowledged = Model.IsAcknowledged;

		UpdateText();

		SaveCommand = new RelayCommand(Save);
		// Acknowledging uses a UAC-aware command tied to the given user action id. It is enabled
		// only while the event needs acknowledgement and is not yet acknowledged.
		AcknowledgeCommand = new UACRelayCommand(acknowledgeUserActionId, Acknowledge, AcknowledeCanExecute);
		ToggleIsExpandedCommand = new RelayCommand(ToggleIsExpanded);
	}

	internal void UpdateText()
	{
		TimeStampAsText = TimeStamp.ToString(Babel.Babel.CurrentCulture);
		TypeAsText = Type.ToString().Localize();
		Message = Model.Message.Localize();
		// When the title localizes to null, the message text is shown as the title.
		Title = Model.Title.Localize() ?? Message;
		// Category text follows the same rule as the category filter entries, so the row's
		// Category can be compared with the selected entry's Text in the list's filter.
		Category = Model.CategoryNeedsLocalization ? Model.Category.Localize() : Model.Category;
		AcknowledgeInfo = Model.AcknowledgeInfo.Localize();
	}

	internal void UpdateIsAcknowledged()
	{
		IsAcknowledged = Model.IsAcknowledged;
		AcknowledgeInfo = Model.AcknowledgeInfo.Localize();
	}

	/// <summary>
	/// The list calls this when an incoming event has the same unique id as this row, so
	/// acknowledgement state and texts are rebuilt from the new copy.
	/// </summary>
	public void Update(SystemEvent model)
	{
		Model = model;

		UpdateIsAcknowledged();
		UpdateText();
	}
}
