/*
 * Builds a popup menu of views each time it opens, because OnBeforeOpen runs Populate, which
 * clears the menu and adds entries again. It first lists the views of its own window, each checked
 * when selected. For the main window only, it then adds every additional window that is not open
 * and has at least one view, followed by that window's views. Choosing any entry clears the menu
 * before it opens a window or selects a view.
 */
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ViewsPopupViewModel:ContextCommandsPopupViewModel
    {
        #region Fields

        private LazyLocalizationString _header;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the views in this page.
        /// </summary>
        public ViewTreeViewModel Views { get; set; }

        public WindowSetting Window { get; set; }

        /// <summary>
        ///     Gets or sets the name of the page.
        /// </summary>
        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with no commands; all entries come from Populate.
        /// </summary>
        public ViewsPopupViewModel(ViewTreeViewModel views,WindowSetting window):base(new ContextCommandModel[0])
        {
            Views = views;
            Window = window;

            // Filling the menu at open time makes it reflect the current open state and selection.
            OnBeforeOpen = Populate;
        }

        #endregion

        #region Methods

        private void Populate()
        {
            Clear();
            AddItemsForWindow(Window);

            // A window that is not the main window lists only its own views.
            if (!Window.IsMainWindow)return;

            //Add the additional Windows

            IMeasurementWindowManager windowManager = Views.WindowManager;

            // A deferred query, evaluated when the foreach below runs.
            var windows = Views.Windows.Where(x => !windowManager.IsOpen(x));

            foreach (WindowSetting wind in windows.Where(x=> Views.GetViewItems(x).Any()))
            {
                // A window that cannot be opened gets an entry with no command, but its views are
                // still listed below it.
                if(Views.WindowManager.CanOpen(wind))
                    AddItem(new ContextCommandModel(new LazyLocalizationString(wind.Name), new RelayCommand(() => OpenWindow(wind)), iconKey: "WindowIcon"));
                else
                    AddItem(new ContextCommandModel(new LazyLocalizationString(wind.Name), false, iconKey: "WindowIcon"));

                AddItemsForWindow(wind);
            }

        }

        private void AddItemsForWindow(WindowSetting windowSetting)
        {
            // The entry is checked when the view is selected.
            foreach (ViewTreeViewItemViewModel viewItem in Views.GetViewItems(windowSetting))
                AddItem(new ContextCommandModel(viewItem.Header, new RelayCommand(()=>SwitchToView(viewItem)),iconKey: viewItem.Icon,isChecked:viewItem.IsSelected));
        }

        private void OpenWindow(WindowSetting window)
        {
            // Clears the menu before the window is created.
            Clear();
            Views.WindowManager.CreateAdditionalMeasurementWindow(window);
        }

        private void SwitchToView(ViewTreeViewItemViewModel viewItem)
        {
            // Clears the menu before selecting the view and expanding the tree to it.
            Clear();
            Views.SelectAndExpandTo(viewItem);
        }

        #endregion
    }
}
