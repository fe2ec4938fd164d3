/*
 * Lets files dropped anywhere on the host window be imported as support requests while this page
 * is loaded. On load it finds the ancestor Window, turns on AllowDrop and hooks its preview drag
 * events, and on unload it restores the saved AllowDrop value and unhooks them. The drag handlers
 * show a copy effect only when the view model can import the path, and the drop handler passes the
 * first path to Import.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Pages.SupportRequest;

namespace CALREFEN.UI.WPF.Views.Pages.SupportRequest {
	public partial class SupportRequestManagerPageView : UserControl {
		public SupportRequestManagerPageView() {
			InitializeComponent();

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		/// <summary>
		/// AllowDrop value the window had before this page changed it, restored on unload.
		/// </summary>
		private bool _windowOldAllowDrop;

		/// <summary>
		/// The window whose drag and drop handlers this page attached on load.
		/// </summary>
		private Window? _window;

		private void OnLoaded(object? sender, RoutedEventArgs e) {
			var window = this.FirstAncestor<Window>();
			_window = window;

			_windowOldAllowDrop = window.AllowDrop;
			window.AllowDrop = true;

			window.PreviewDragEnter += OnWindowPreviewDragEnter;
			// DragOver reuses the enter handler, so the effect is recomputed while the cursor
			// moves.
			window.PreviewDragOver += OnWindowPreviewDragEnter;
			window.PreviewDrop += OnWindowPreviewDrop;
		}

		private void OnUnloaded(object? sender, RoutedEventArgs e) {
			var window = _window;
			// Returns early when nothing was hooked, such as on a second unload.
			if(window is null) {
				return;
			}
			_window = null;
			window.AllowDrop = _windowOldAllowDrop;

			window.PreviewDragEnter -= OnWindowPreviewDragEnter;
			window.PreviewDragOver -= OnWindowPreviewDragEnter;
			window.PreviewDrop -= OnWindowPreviewDrop;
		}

		private void OnWindowPreviewDragEnter(object? sender, DragEventArgs e) {
			if(DataContext is not SupportRequestManagerPageViewModel supportRequestManagerPageViewModel) {
				return;
			}

			if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
				var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
				// Copy is offered only for exactly one importable path, so dragging two files
				// gives None.
				e.Effects = paths.Length == 1 && supportRequestManagerPageViewModel.CanImport(paths[0]) ? DragDropEffects.Copy : DragDropEffects.None;
				e.Handled = true;
			}
		}

		private void OnWindowPreviewDrop(object sender, DragEventArgs e) {
			if(DataContext is not SupportRequestManagerPageViewModel supportRequestManagerPageViewModel) {
				return;
			}

			if(!e.Data.GetDataPresent(DataFormats.FileDrop)) {
				return;
			}

			var paths = (string[])e.Data.GetData(DataFormats.FileDrop);

			try {
				supportRequestManagerPageViewModel.Import(paths[0]);

			}
			catch(Exception exception) {
				// The failure is logged instead of thrown, so the drop is still marked handled.
				ErrorLogViewModel.Instance.AddError("Unable to add support request", exception);
			}

			e.Handled = true;
		}

	}
}
