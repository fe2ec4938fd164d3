/*
 * Represents one selectable view type in the edit-view dialog. The constructor builds a localized
 * header from the type's enum description and falls back to the enum name. For types that support
 * result selection, it also builds a results list: an X picker, plus a second Y picker for output
 * line charts, with the first picker selected. For other types Results stays null.
 * ViewTypeListViewModel reads Results only for types that support result selection, and it
 * rebuilds each picker with outputs filtered to the type.
 */
using System.Linq;
using CALREFEN.UI.Base;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    public class ViewTypeListItemViewModel : ListItemViewModelBase<ViewTypeListViewModel, ViewTypeListItemViewModel>
    {
        #region Fields

        private LazyLocalizationString _header;


        #endregion

        /// <summary>
        /// Gets the model.
        /// </summary>
    public ResultViewType Model { get; private set; }

        /// <summary>
        /// Gets the header.
        /// </summary>
        public LazyLocalizationString Header
        {
            get => _header;
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the results model.
        /// </summary>
        public ResultsSelectionListViewModel Results { get; private set; }

        /// <summary>
        /// Gets the settings model.
        /// </summary>
        public ViewItemSettingBase SettingsModel { get; internal set; }

        /// <summary>
        /// Gets or sets the select command.
        /// </summary>
        public RelayCommand SelectCommand { get; private set; }

        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTypeListItemViewModel"/> class.
        /// </summary>
        /// <param name="model">The view type.</param>
        /// <param name="availableOutputsCache">The available outputs.</param>
        public ViewTypeListItemViewModel(ResultViewType model, AvailableOutputsCache availableOutputsCache)
        {
            Model = model;
            
            // When no description is found, the result is null and the fallback below applies.
            var description = EnumDescriptionReflector.GetDescription(model, true).ToLocalizableText();
            // Falls back to the enum member's own name, for example "OutputLineChart".
            string desc = description != null ? (string)description : model.ToString();

            Header = (LazyLocalizationString)desc.ToLocalizableText();

            // Results is assigned only in this branch; otherwise it stays null.
            if (model.SupportsResultSelection())
            {

                Results = new ResultsSelectionListViewModel();
                Results.Items.Add(new ResultsSelectionListItemViewModel(
                                      new ResultListViewModel(availableOutputsCache),
                                      new LazyLocalizationString("EditViewDialogResultsStepXLabel".ToLocalizableText())));
                // Only the first (X) picker can ever switch to multiple selection.
                if (Model.SupportsMultipleResults())
                {
                    Results.Items[0].Results.SelectionMode = ListSelectionMode.Multiple;
                }

                // Only output line charts get a second picker, which makes Items.Count 2.
                // EditViewDialogResultsStepViewModel reads a count above 1 as needing multiple
                // results selection.
                if (Model == ResultViewType.OutputLineChart)
                {
                    Results.Items.Add(new ResultsSelectionListItemViewModel(
                                          new ResultListViewModel(availableOutputsCache),
                                          new LazyLocalizationString("EditViewDialogResultsStepYLabel".ToLocalizableText())));
                }

               
                // Selects the X picker so that it is the one shown first.
                Results.SelectedItem = Results.Items.First();
            }

            // Select comes from the list-item base class.
            SelectCommand = new RelayCommand(this.Select);
        }

        #endregion
       
        
    }
}
