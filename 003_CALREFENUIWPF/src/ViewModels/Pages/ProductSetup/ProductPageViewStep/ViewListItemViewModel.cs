/*
 * Wraps one ViewSetting as a row in the view list, mirroring its Name through a property binding
 * and carrying error and warning flags for display. The editor for the setting is built lazily on
 * first read of Editor, on the app thread, using services taken from the owning list's Step, so
 * Editor stays null until the item has a List. Update hands the same model to the editor again so
 * it reloads.
 */
using JetBrains.Annotations;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using System.ComponentModel;
using CALREFEN.UI.WPF.IO;

#nullable enable

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep {
	public class ViewListItemViewModel : ListItemViewModelBase<ViewListViewModel, ViewListItemViewModel> {
		public ViewSetting Model { get; private set; }

		private ResultViewEditorViewModel? _editor;
		[UsedImplicitly]
		public ResultViewEditorViewModel? Editor {
			get {
				// Built at most once; while the item has no List the getter keeps returning null
				// and retries on the next read.
				if (_editor == null && List != null) {
					ThreadingOperations.ExecuteOrInvokeInAppThread(() => {
						_editor = new ResultViewEditorViewModel(
								List.Step.UndoManagerProvider,
								Toolkit.UserInterface.SupportedLiveViewTypes,
								isHistory: false,
								outputsCache: List.Step.OutputsCache!,
								titleGenerator: null,
								dialogHost: List.Step.DialogHost!,
								viewTemplateSelector: List.Step._viewTemplateSelectorInstance) {
							IsInEditMode = true,
							Model = Model
						};
					});
				}
				return _editor;
			}
		}

		/// <summary>
		/// Keeps Name in step with Model.Name; held in a field so the binding lives as long as the
		/// item.
		/// </summary>
		private readonly PropertyBinding _nameBinding;
		private string? _name;
		[UsedImplicitly]
		public string? Name {
			get => _name;
			set {
				if (value == _name) return;
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		private bool _hasErrors;
		[UsedImplicitly]
		public bool HasErrors {
			get => _hasErrors;
			set {
				if (value == _hasErrors) return;
				_hasErrors = value;
				OnPropertyChanged(nameof(HasErrors));
			}
		}

		private bool _hasWarnings;
		[UsedImplicitly]
		public bool HasWarnings {
			get => _hasWarnings;
			set {
				if (value == _hasWarnings) return;
				_hasWarnings = value;
				OnPropertyChanged(nameof(HasWarnings));
			}
		}

		public ViewListItemViewModel(ViewSetting model) {
			Model = model;
			_nameBinding = new PropertyBinding(Model, nameof(Model.Name), this, nameof(Name));
		}

		public void Update() {
			// Assigning null first makes the next line a change from null to Model, so the editor
			// receives the same instance again; Editor must already be non-null here, which needs
			// List to be set.
			Editor.Model = null;
			Editor.Model = Model;
		}
	}
}
