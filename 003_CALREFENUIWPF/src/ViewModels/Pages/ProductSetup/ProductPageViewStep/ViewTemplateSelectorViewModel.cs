/*
 * Builds and maintains the list of view templates offered for adding a live or historical view,
 * and turns templates into views and views into templates. The item list loads lazily on a worker
 * task the first time Items is read. It holds a fixed Empty View entry followed by the provider's
 * templates of the selector's mode. Each instance registers itself in a static list of weak
 * references. Any add, rename or delete through one selector then sets Items to null on every live
 * selector, and each one reloads on its next read. Name input and delete confirmation go through
 * the dialog host, whose callbacks do the work on the provider and on the add-view delegate the
 * caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Selectors;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public class ViewTemplateSelectorViewModel : ViewModelBase
	{
		// Properties
		public IViewTemplateProvider Provider { get; private set; }
		public MessageDialogHostViewModel DialogHost { get; private set; }
		public bool IsHistorical { get; private set; }

		public UIObservableCollection<ViewTemplateSelectorItemViewModel> Items
		{
			get
			{
				// The lock makes the null check and the setting of _loadingItems one step, so
				// concurrent reads start only one LoadItems task. Until that task finishes, the
				// getter returns null.
				lock (_loadingItemsCheckLock)
				{
					if(_items == null && !_loadingItems)
					{
						_loadingItems = true;
						Task.Factory.StartNew(LoadItems);
					}
				}

				return _items;
			}
			set
			{
				if (value == _items)
				{
					return;
				}

				_items = value;
				OnPropertyChanged();
			}
		}

		// Fields
		UIObservableCollection<ViewTemplateSelectorItemViewModel> _items;
		/// <summary>
		/// True from the moment a load task is started until LoadItems publishes its result; it is
		/// only read and written under _loadingItemsCheckLock.
		/// </summary>
		bool _loadingItems;
		private readonly object _loadingItemsCheckLock = new object();
		/// <summary>
		/// Receives the cloned, renamed view together with the template definition's original name.
		/// </summary>
		readonly Action<ViewSetting, string> _addViewCore;
		/// <summary>
		/// Supplies the current views, whose names are handed to the add-view dialog.
		/// </summary>
		private readonly Func<IEnumerable<ViewSetting>> _getViews;

		// Statics
		static List<WeakReference<ViewTemplateSelectorViewModel>> Instances = new List<WeakReference<ViewTemplateSelectorViewModel>>();

		// Constructors
		public ViewTemplateSelectorViewModel(IViewTemplateProvider provider, bool isHistorical, MessageDialogHostViewModel dialogHost, Action<ViewSetting, string> addViewCore, Func<IEnumerable<ViewSetting>> getViews)
		{
			Provider = provider;
			DialogHost = dialogHost;
			IsHistorical = isHistorical;
			_addViewCore = addViewCore;
			_getViews = getViews;
			Instances.Add(new WeakReference<ViewTemplateSelectorViewModel>(this));
			// Dead references are dropped on each construction, so the list keeps only selectors
			// that are still alive.
			TrimInstancesList();
		}

		// Methods
		public void LoadItems()
		{
			// The first entry is always a built-in 12 by 12 Empty View that does not come from the
			// provider.
			var items = new UIObservableCollection<ViewTemplateSelectorItemViewModel>
			{
				new ViewTemplateSelectorItemViewModel(this, new ViewTemplate { IsBuiltIn = true, Definition = new ViewSetting { Name = "Empty View".ToLocalizableText(), SizeX = 12, SizeY = 12 }})
			};

			// Add only the view templates that are for the current mode of the selector (live/historical)
			// Note: Default view templates come before all other templates
			foreach(var viewTemplate in Provider.GetAvailableViewTemplates().Where(x => x.IsHistorical == IsHistorical).OrderBy(x => !x.IsBuiltIn).ThenBy(x => x.Definition.Name))
			{
				// OrderBy on !IsBuiltIn sorts false before true, so a built-in B and a custom A
				// come out as B, then A, and names order each group.
				items.Add(new ViewTemplateSelectorItemViewModel(this, viewTemplate));
			}

			lock(_loadingItemsCheckLock)
			{
				// Assigning through the setter raises PropertyChanged. Clearing the flag under the
				// getter's lock keeps a reader from seeing the flag cleared while _items is still
				// null, which would start a second load.
				Items = items;
				_loadingItems = false;
			}
		}

		static void TrimInstancesList()
		{
			Instances = Instances.Where(x => x.TryGetTarget(out _)).ToList();
		}

		static void HandleViewTemplatesModified()
		{
			foreach (var weakReference in Instances)
			{
				if(weakReference.TryGetTarget(out var item))
				{
					// Setting null raises PropertyChanged, and the next read of Items starts a
					// fresh LoadItems, also on the selector that made the change.
					item.Items = null;
				}
			}
		}

		internal void AddView(ViewTemplate template)
		{
			// An encoded localizable name is suggested in the current language, and a plain name
			// is suggested as it is.
			var suggestedName = template.Definition.Name.IsEncodedLocalizableText()
				? template.Definition.Name.Localize()
				: template.Definition.Name;

			// The dialog gets the names of the existing views and calls AddView(string,
			// ViewTemplate) with the chosen name.
			DialogHost.ShowAddNewNameInputDialog(MessageDialogCommonSymbol.New,
				"Add View".Localize(),
				"Please enter a name for the new view".Localize(),
				name => AddView(name, template),
				suggestedName,
				_getViews().Select(x => x.Name));
		}

		void AddView(string name, ViewTemplate template)
		{
			// Cloning leaves the template's own definition unchanged when the new view is renamed
			// and given this selector's mode.
			var view = template.Definition.Clone();
			view.Name = name;
			view.IsHistorical = IsHistorical;

			_addViewCore(view, template.Definition.Name);
		}

		public void Delete(ViewTemplateSelectorItemViewModel item)
		{
			// Runs only from the Delete button: the template is removed from the provider, then
			// from this list, then every selector is reset.
			Action deleteAction = () =>
			{
				Provider.RemoveViewTemplate(item.Model.Id);
				Items.Remove(item);
				HandleViewTemplatesModified();
			};

			DialogHost.ShowDialog(MessageDialogStyle.Negative,
				MessageDialogCommonSymbol.Acknowledge,
				"Confirm Delete".Localize(),
				"AskViewTemplateDelete".Localize(),
				new MessageDialogButtonViewModel(
					"Delete".Localize(),
					deleteAction,
					isDefault: false,
					isCancel: false,
					isAffirmative: true),
				new MessageDialogButtonViewModel(
					"Cancel".Localize(),
					true, true));
		}

		public void Rename(ViewTemplateSelectorItemViewModel item)
		{
			Action<string> action = name =>
			{
				// The stored template is renamed and saved before the displayed name changes, and
				// the list is then re-sorted by SortKey without a reset.
				item.Model.Definition.Name = name;
				Provider.UpdateViewTemplate(item.Model);

				item.Name = new LazyLocalizationString(name);
				Items.SortWithoutReset(x => x.SortKey);
				HandleViewTemplatesModified();
			};

			DialogHost.ShowRenameNameInputDialog(MessageDialogCommonSymbol.Edit,
				"Rename ViewTemplate".Localize(),
				"Please enter a new name for the view template".Localize(),
				action,
				item.Name.ToString(),
				Items.Where(x => x.Model.IsHistorical == IsHistorical && x != item).Select(x => x.Name.ToString()));
		}

		public void CreateTemplate(ResultViewEditorViewModel editor)
		{
			// Offers the names of the provider's templates in this selector's mode, with a
			// localized ViewTemplate as the default name.
			DialogHost.ShowAddNewNameInputDialog(MessageDialogCommonSymbol.New,
				"Add ViewTemplate".Localize(),
				"Please enter a name for the new view template".Localize(),
				name => CreateTemplate(name, editor),
				"ViewTemplate".Localize(),
				Provider.GetAvailableViewTemplates()
					.Where(x => x.IsHistorical == IsHistorical)
					.Select(x => x.Definition.Name));
		}

		void CreateTemplate(string name, ResultViewEditorViewModel editor)
		{
			// Deselect all rows/cells so they aren't highlighted in the rendered image
			editor.View.ClearSelection();

			// Find view that currently holds the editor we are rendering
			// Note: There aren't any mayor drawbacks in rendering the UIElement as an ImageSource. This can be as low as Window level in the UIElement hierarchy.
			var view = ViewLocator.FindView(editor, null, null);
			// If no view or matching element is found, no template is created and the dialog
			// callback ends without any notice.
			if (view != null)
			{
				// Find the ui element showing the current editor we are showing (e.g. product view link/configuration/presentation/selectors)
				var viewToRender = view.EnumerateVisualDescendantsDepthFirst().OfType<FrameworkElement>().FirstOrDefault(x => x.DataContext == editor.View);
				if (viewToRender != null) // else something is broken with logic above?
				{
					// Input priority is below Render in WPF, so pending rendering of the cleared
					// selection is processed before the bitmap is taken.
					ThreadingOperations.BeginInvokeInAppThread(() => CreateTemplate(name, viewToRender, editor), System.Windows.Threading.DispatcherPriority.Input);
				}
			}
		}

		void CreateTemplate(string name, UIElement viewToRender, ResultViewEditorViewModel editor)
		{
			// Each template gets a new id, and the editor's model is cloned so that naming the
			// template leaves the edited view untouched.
			var template = new ViewTemplate { Id = Guid.NewGuid(), IsHistorical = IsHistorical, Definition = editor.Model.Clone() };
			template.Definition.Name = name;
			var bitmap = viewToRender.RenderToBitmap();
			bitmap.Freeze();

			// Encode to PNG at an arbitrary dpi, but not the dpi of the source image because that is the total monitor dpi, not the scaling of the UI elements
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var outputStream = new MemoryStream())
			{
				encoder.Save(outputStream);
				// The PNG bytes are wrapped while the stream is still open, because the using
				// block disposes it right after.
				template.Preview = new NamedByteData("Preview", outputStream);
			}

			Provider.AddViewTemplate(template);
			// If this list was never loaded or has been reset, nothing is added here, and the next
			// read loads the new template from the provider.
			if (_items != null)
			{
				_items.Add(new ViewTemplateSelectorItemViewModel(this, template));
				_items.SortWithoutReset(x => x.SortKey);
			}

			HandleViewTemplatesModified();
		}
	}
}
