/*
 * Drives a dialog where the user picks one snapshot from one of several snapshot databases and
 * confirms it with OK. The constructor fills the database list, selects the first database and
 * wires the selection events. Whenever the selected database changes, the handlers move to that
 * database's snapshot list, so only its selection and double-click events reach the dialog. Each
 * change of the selected snapshot updates the shared Preview and re-evaluates the OK command, and
 * a double-click on a selected snapshot acts like pressing OK.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base
{
	public class DisplaySnapshotsDialogViewModel : MessageDialogViewModel
	{
		private readonly Action<SnapshotListItemViewModel> _okAction;
		public MessageDialogHostViewModel DialogHost { get; }
		public SnapshotDatabaseListViewModel Databases { get; } = new SnapshotDatabaseListViewModel();
		public SnapshotPreviewViewModelBase Preview { get; }
		public RelayCommand OkCommand { get; }

		/// <summary>
		/// Closes the dialog before handing the chosen snapshot to the callback; the callback is
		/// skipped when nothing is selected at that point.
		/// </summary>
		private void Ok()
		{
			Close();
			var item = Databases.SelectedItem?.Snapshots.SelectedItem;
			if (item != null)
				_okAction(item);
		}

		private bool CanOk()
		{
			var item = Databases.SelectedItem?.Snapshots.SelectedItem;
			return item != null;
		}

		public DisplaySnapshotsDialogViewModel(LazyLocalizationString caption, MessageDialogHostViewModel dialogHost, Action<SnapshotListItemViewModel> okAction, SnapshotPreviewViewModelBase preview, params SnapshotDatabaseListItemViewModelBase[] databases)
		{
			Caption = caption;
			DialogHost = dialogHost;
			Preview = preview;

			_okAction = okAction;
			Databases.Items.AddRange(databases);
			Databases.SelectedItem = Databases.Items.FirstOrDefault();
			Databases.SelectedItemChanged += OnSelectedDatabaseChanged;
			// Called once by hand so the handlers, the preview and the OK state match the
			// initially selected database before any user change.
			OnSelectedDatabaseChanged(null, null);

			OkCommand = new RelayCommand(Ok, CanOk);
			Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OkCommand, false, false) { Dialog = this });
			Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), true, true) { Dialog = this });
		}

		private void OnSelectedDatabaseChanged(object sender, EventArgs e)
		{
			// Detaches from every database's list first; removing a handler that was never
			// attached is a no-op for C# events, so this also works on the first call.
			Databases.Items.ForEach(x => x.Snapshots.SelectedItemChanged -= OnSelectedSnapshotChanged);
			Databases.Items.ForEach(x => x.Snapshots.ItemDoubleClicked -= OnSnapshotDoubleClicked);
			if (Databases.SelectedItem != null)
			{
				Databases.SelectedItem.Snapshots.SelectedItemChanged += OnSelectedSnapshotChanged;
				Databases.SelectedItem.Snapshots.ItemDoubleClicked += OnSnapshotDoubleClicked;
			}
			OnSelectedSnapshotChanged(null, null);
		}

		private void OnSelectedSnapshotChanged(object sender, EventArgs e)
		{
			Preview.Snapshot = Databases.SelectedItem?.Snapshots.SelectedItem?.Snapshot;
			UpdateCommands(OkCommand);
		}

		private void OnSnapshotDoubleClicked(SnapshotListItemViewModel item)
		{
			// Reuses the OK rule, so a double-click while no snapshot is selected does nothing.
			if (!CanOk() || (OkCommand == null))
				return;

			Ok();
		}
	}
}
