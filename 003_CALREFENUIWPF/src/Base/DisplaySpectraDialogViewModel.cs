/*
 * Drives a dialog that lists spectra grouped by database through a SelectSpectrumViewModel, and
 * either saves them to files or returns one chosen source. The first constructor builds a save
 * dialog with Save All, Save Selected and Cancel. The second builds a picker with OK and Cancel,
 * so only one of SaveSelectedCommand and OkCommand is ever set. While the dialog is attached to a
 * host, a one-second timer refreshes the listed time stamps. The folders last used for saving live
 * in static fields, so later dialogs in the same process start there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.IO;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.ViewModels;
using static System.String;

namespace CALREFEN.UI.WPF.Base
{
	public class DisplaySpectraDialogViewModel : MessageDialogViewModel
	{
		private IntervalActionHelper _updateTimer;
		private readonly SelectSpectrumViewModel _content;
		private readonly Action<SpectraSourceListItemViewModelBase> _okAction;
		/// <summary>
		/// Static fields shared by all instances; each stays null until its first use, and until
		/// then the Desktop is the fallback folder.
		/// </summary>
		private static string _saveAllDefaultFolder;
		private static string _saveSelectedDefaultFolder;
		public MessageDialogHostViewModel DialogHost { get; }
		public RelayCommand SaveAllCommand { get; }
		private void SaveAll()
		{
			var defaultFolder = _saveAllDefaultFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			DialogHost.ShowFolderBrowserDialog("SaveSpectraFolderBrowserDialogCaption".Localize(), folder =>
			{
				_saveAllDefaultFolder = folder;

				// Collects the spectrum and postfix of every source in every database, not only
				// those of the selected database, before any file is written.
				var spectra = _content.SpectraDatabases.Items.SelectMany(x => x.SpectraSources.Items.Select(y => new { y.SpectrumResult, y.SaveNamePostFix })).ToList();
				foreach (var pair in spectra)
				{
					var spectrum = pair.SpectrumResult;
					// The name is the formatted time stamp, a space, and the localized spectrum
					// name passed through EncodeFilename; a non-empty postfix such as 2 appends "
					// (2)", and ".dat" ends the name.
					string filename = TimeFormat.CalendarDayTime2.Format(spectrum.TimeStamp) + " " + spectrum.Info.GetLocalizedQualifiedNameWithoutCategory(CultureInfo.CurrentCulture).EncodeFilename();
					if ((pair.SaveNamePostFix != null) && !IsNullOrEmpty("" + pair.SaveNamePostFix))
						filename += " (" +pair.SaveNamePostFix + ")";
					filename += ".dat";

					SaveSpectrum(spectrum, Path.Combine(folder, filename));
				}
				// Runs inside the folder callback, after every spectrum has been written or its
				// failure logged.
				Close();
			}, null, defaultFolder);
		}

		private static void SaveSpectrum(ISpectrumResult result, string filename)
		{
			// Any exception from deriving the path or exporting is logged as a warning and
			// swallowed, so one failing spectrum does not stop Save All from handling the rest.
			try
			{
				filename = FileSystemUtility.DeriveUniqueFilePath(filename);
				var fileType = filename.ToSpectralFileType();
				// The file type passed to the export is derived from the final filename.
				ResultWriter.ExportSpectrum(result, filename, fileType, ResultValidityPersistenceMode.PersistOuterValues, false);
			}
			catch
			(Exception ex)
			{
				Logger.Warning("DisplaySpectraDialog." + nameof(SaveSpectrum), "" + ex);
			}
		}

		public RelayCommand SaveSelectedCommand { get; }
		private void SaveSelected()
		{
			var item = _content.SpectraDatabases.SelectedItem.SpectraSources.SelectedItem;
			var result = item.SpectrumResult;

			var defaultFolder = _saveSelectedDefaultFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			// Same naming scheme as Save All but without an extension; this name only seeds the
			// save dialog, and the path the user confirms is the one written.
			string filename = TimeFormat.CalendarDayTime2.Format(result.TimeStamp) + " " + result.Info.GetLocalizedQualifiedNameWithoutCategory(CultureInfo.CurrentCulture).EncodeFilename();
			if ((item.SaveNamePostFix != null) && !IsNullOrEmpty("" + item.SaveNamePostFix))
				filename += " (" + item.SaveNamePostFix + ")";
			DialogHost.ShowSaveFileDialog("SaveSpectrumSelectFileDialogCaption".Localize(), "SaveSpectrumFilter".Localize(), Path.Combine(defaultFolder, filename), filename =>
			{
				// Keeps the directory of the confirmed path so the next Save Selected starts
				// there.
				_saveSelectedDefaultFolder = Path.GetDirectoryName(filename);

				SaveSpectrum(result, filename);
				Close();
			}, null);
		}

		private bool CanSaveSelected()
		{
			var item = _content.SpectraDatabases.SelectedItem?.SpectraSources.SelectedItem;
			// Requires a selected source that already has a spectrum result; Save Selected stays
			// disabled otherwise.
			return (item?.SpectrumResult != null);
		}

		public RelayCommand OkCommand { get; }
		/// <summary>
		/// Closes first, then passes the selected source item to the callback given to the second
		/// constructor.
		/// </summary>
		private void Ok()
		{
			Close();
			_okAction(_content.SpectraDatabases.SelectedItem.SpectraSources.SelectedItem);
		}

		private bool CanOk()
		{
			var item = _content.SpectraDatabases.SelectedItem?.SpectraSources.SelectedItem;
			// OK requires a selected item with a Source, which is a different condition from the
			// one Save Selected uses.
			return item?.Source != null;
		}

		public DisplaySpectraDialogViewModel(LazyLocalizationString caption, MessageDialogHostViewModel dialogHost, params SpectraDatabaseListItemViewModelBase[] databases)
		{
			DialogHost = dialogHost;
			Caption = caption;

			var content = _content = new SelectSpectrumViewModel();
			content.SpectraDatabases.Items.AddRange(databases);
			content.SpectraDatabases.SelectedItem = content.SpectraDatabases.Items.FirstOrDefault();
			content.SelectedSpectrumChanged += OnSelectedSpectrumChanged;
			content.SelectedSpectrumDoubleClicked += OnSelectedSpectrumDoubleClicked;
			Content = content;

			SaveAllCommand = new RelayCommand(SaveAll);
			SaveSelectedCommand = new RelayCommand(SaveSelected, CanSaveSelected);
			Buttons.Add(new MessageDialogButtonViewModel("Save All".Localize(), SaveAllCommand, false, false) { Dialog = this });
			Buttons.Add(new MessageDialogButtonViewModel("Save Selected".Localize(), SaveSelectedCommand, false, false) { Dialog = this });
			Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), true, true) { Dialog = this });
		}

		public DisplaySpectraDialogViewModel(LazyLocalizationString caption, MessageDialogHostViewModel dialogHost, Action<SpectraSourceListItemViewModelBase> okAction, params SpectraDatabaseListItemViewModelBase[] databases)
		{
			Caption = caption;
			DialogHost = dialogHost;
			_okAction = okAction;

			var content = _content = new SelectSpectrumViewModel();
			content.SpectraDatabases.Items.AddRange(databases);
			content.SpectraDatabases.SelectedItem = content.SpectraDatabases.Items.FirstOrDefault();
			content.SelectedSpectrumChanged += OnSelectedSpectrumChanged;
			content.SelectedSpectrumDoubleClicked += OnSelectedSpectrumDoubleClicked;
			Content = content;

			OkCommand = new RelayCommand(Ok, CanOk);
			Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OkCommand, false, false) { Dialog = this });
			Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), true, true) { Dialog = this });
		}

		/// <summary>
		/// Tied to host attachment: attaching starts a one-second timer that calls UpdateTimeStamps
		/// on the content, and detaching finishes the timer and drops it.
		/// </summary>
		protected override void OnHostChanged()
		{
			if (Host != null)
				_updateTimer = new IntervalActionHelper(TimeSpan.FromSeconds(1), _content.UpdateTimeStamps) { IsEnabled = true };
			else
			{
				_updateTimer.Finish(false);
				_updateTimer = null;
			}
		}

		private void OnSelectedSpectrumChanged(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		/// <summary>
		/// A double-click saves in the save dialog and confirms in the picker, because each
		/// constructor creates only one of the two commands checked here.
		/// </summary>
		private void OnSelectedSpectrumDoubleClicked(object sender, EventArgs e)
		{
			if (CanSaveSelected() && (SaveSelectedCommand != null))
				SaveSelected();
			else if (CanOk() && (OkCommand != null))
				Ok();
		}
	}
}
