/*
 * Shows and edits one calculation entry of a product setup step, where the entry is a group of
 * calculation descriptions that share one name and the first description drives the displayed
 * properties, inputs and outputs. Refresh sends every description in the group to the step's
 * configuration provider and writes each returned description back into the group and into the
 * step's description list at the same position. It then rebuilds the property editor, the input
 * and output views and the general check result from the first description. Edits made in the
 * property editor are copied into every description's options, logged on the product definition,
 * and then followed by another Refresh. Rename, remove and move change the step's flat description
 * list and rebuild the step's calculation list from it. Renaming also carries the new name into
 * every place that refers to the group's outputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.Math.Calculation.Prediction.Constants;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
    /// <summary>
    /// Encapsulates the view model of a calculation details.
    /// </summary>
    public class CalculationDetailsViewModel : ViewModelBase, ILocalizableViewModel, IModelCheckableViewModel
    {
        #region Fields
        /// <summary>
        /// Raised only on change; rebuilt by Localize from the first description's calculation
        /// name.
        /// </summary>
        private LazyLocalizationString _title;
        private ListCollectionView _categorizedInputs;
        private bool _hasInputCategories;
        private ListCollectionView _categorizedOutputs;
        private bool _hasOutputCategories;
        private bool _hasPropertiesOrInputs;
        /// <summary>
        /// Cached result of UpdateCanMove: true when the item can move at least one way.
        /// </summary>
        private bool _canMove;
        private ModelCheckResultViewModel _modelCheckResult;
        /// <summary>
        /// Identity of this instance, taken from the shared counter, and passed to the outputs
        /// cache when the cross-sequence warning is checked.
        /// </summary>
        private readonly long _id;
        /// <summary>
        /// Shared by all instances and post-incremented, so the first instance gets 0, the next 1,
        /// and so on.
        /// </summary>
        private static long _nextId;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationDetailsViewModel"/> class.
        /// </summary>
        /// <param name="model">
        /// The model of the calculation.
        /// </param>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="step"></param>
        public CalculationDetailsViewModel(List<CalculationDescription> model, CalculationListItemViewModel parent, ProductPageCalculationStepViewModel step)
        {
            // Post-increment: this instance takes the current counter value, and the next instance
            // gets the value one higher.
            _id = _nextId++;
            Model = model;
            Parent = parent;
            Step = step;
            // Inputs must exist before the property editor is built, because the editor's item
            // context keeps a reference to this list.
            Inputs = new CalculationInputListViewModel(this);
            Outputs = new CalculationOutputListViewModel(this);
            // The item context starts with the first description, or null if the list is empty;
            // Refresh later points it at the refreshed first description.
            PropertyEditor = new PropertyEditorViewModel
            {
                SortComparism = PropertyEditorViewModel.SortOrderSortComparism,
                DialogHost = Step.DialogHost,
                HideCategoryIfOnlyOne = false,
                OnLocalize = OnPropertyEditorItemLocalize,
                CreateItemContext =
                    {
                        CalculationDescription = model.FirstOrDefault(),
                        ControlProvider = parent.Step.ControlProvider,
                        ConfigurationProvider = parent.Step.ConfigurationProvider,
                        ProductDescription = parent.Step.ProductDefinition.Description,
                        Inputs = Inputs
                    }
            };
            // Every edit in the editor goes to OnPropertyEditorPropertyModified, which copies the
            // value into all descriptions of the group.
            PropertyEditor.PropertyModified += OnPropertyEditorPropertyModified;

            // Refresh runs before Localize, so the Title is built from the refreshed first
            // description and not from the one passed in.
            Refresh();
            Localize();

            RenameCommand = new RelayCommand(Rename);
            RemoveCommand = new RelayCommand(Remove);
            // The CanExecute predicates of both move commands also recompute CanMove as a side
            // effect, so the binding stays current whenever commands are requeried.
            MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the model.
        /// </summary>
        public List<CalculationDescription> Model { get; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public CalculationListItemViewModel Parent { get; }

        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        public ProductPageCalculationStepViewModel Step { get; set; }

        /// <summary>
        /// Gets a value indicating whether the calculation is marked as source calculation.
        /// </summary>
        public bool IsSourceCalculation => Step.SourceCalculationTypes.Contains(Model[0].CalculationType);

        /// <summary>
        /// Gets the title.
        /// </summary>
        public LazyLocalizationString Title
        { 
            // Changes only through Localize, which wraps the current calculation name.
            get { return _title; }

            private set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of the calculation.
        /// </summary>
        public string Name
        {
            // The group name is the first description's name; Rename and the setter keep every
            // description in the group on the same name.
            get => Model[0].CalculationName;

            set
            {
                if (value == Name) return;
                // The current group name is left out of the taken names, so the group does not
                // clash with itself; the coerced result can still equal the old name, which the
                // next check catches.
                var newValue = NamingUtility.CoerceTrimmedUniqueName(value, Name, Step.CalculationDescriptions.Where(x => x.CalculationName != Model[0].CalculationName).Select(x => x.CalculationName));
                if (newValue == Name) return;

                // Every description in the group is renamed, together with the calculation name
                // stored on each of its outputs.
                foreach (var description in Model)
                {
                    description.CalculationName = newValue;

                    foreach (var output in description.Outputs)
                        output.Output.CalculationName = newValue;

                    // Result IDs of this description's outputs, used below to find every reference
                    // to them elsewhere in the product.
                    var outputIds = description.Outputs.Select(x => x.Output.ResultID).ToArray();

                    // Inputs anywhere in the step that consume one of these outputs carry the
                    // calculation name too, so it is rewritten to keep them matched.
                    foreach (var inputDefinition in Step.EnumerateInputs().Where(x => x.Output != null && outputIds.Contains(x.Output.ResultID)))
                        inputDefinition.Output.CalculationName = newValue;

                    // Evaluation bindings and view items store the producing calculation's name as
                    // well; each one whose result ID belongs to this group is updated.
                    foreach (var binding in Step.ProductDefinition.Current.EvaluationSetting.EvaluationDescriptions.Where(x => outputIds.Contains(x.Result.ResultID)))
                        binding.Result.CalculationName = newValue;

                    foreach (var result in Step.ProductDefinition.Current.ViewSetting.ViewSettings.SelectMany(x => x.ViewItemSettings).SelectMany(x => x.GetResultOrResults()).Where(x => outputIds.Contains(x.ResultID)))
                        result.CalculationName = newValue;
                }

                // After all references are rewritten: notify, mark the step modified, rebuild the
                // Title and parent labels, and push the renamed group to the parent item.
                OnPropertyChanged();
                Step.SetIsModified();
                Localize();
                Parent.Update(Model);

                // Update display for output context menu
                foreach (var item in Parent.List.Items)
                    item.Details.Refresh();
            }
        }

        /// <summary>
        /// Gets the property editor.
        /// </summary>
        public PropertyEditorViewModel PropertyEditor { get; }

        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        public CalculationInputListViewModel Inputs { get; protected set; }

        /// <summary>
        /// Gets or sets the categorized inputs.
        /// </summary>
        public ListCollectionView CategorizedInputs
        {
            get { return _categorizedInputs; }
            set
            {
                if (value == _categorizedInputs) return;
                _categorizedInputs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has input categories.
        /// </summary>
        public bool HasInputCategories
        {
            get { return _hasInputCategories; }
            set
            {
                if (value == _hasInputCategories) return;
                _hasInputCategories = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the outputs.
        /// </summary>
        public CalculationOutputListViewModel Outputs { get; protected set; }

        /// <summary>
        /// Gets or sets the categorized outputs.
        /// </summary>
        public ListCollectionView CategorizedOutputs
        {
            get { return _categorizedOutputs; }
            set
            {
                if (value == _categorizedOutputs) return;
                _categorizedOutputs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has output categories.
        /// </summary>
        public bool HasOutputCategories
        {
            get { return _hasOutputCategories; }
            set
            {
                if (value == _hasOutputCategories) return;
                _hasOutputCategories = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has properties.
        /// </summary>
        public bool HasPropertiesOrInputs
        {
            get { return _hasPropertiesOrInputs; }
            set
            {
                if (value == _hasPropertiesOrInputs) return;
                _hasPropertiesOrInputs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can be moved.
        /// </summary>
        public bool CanMove
        {
            get => _canMove;
            private set
            {
                if (value == _canMove)
                    return;

                _canMove = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Combines both directions, so CanMove is false only for a source calculation or for a
        /// single non-source item that cannot move either way.
        /// </summary>
        private void UpdateCanMove()
        {
            CanMove = CanMoveDownInternal() || CanMoveUpInternal();
        }

        /// <summary>
        /// Gets the rename command.
        /// </summary>
        public ICommand RenameCommand { get; }
        private void Rename()
        {
            // Names of all other calculations; the dialog uses them to reject duplicates.
            var usedNames = Step.CalculationDescriptions.Where(x => x.CalculationName != Model[0].CalculationName).Select(x => x.CalculationName);
            Step.DialogHost.ShowRenameNameInputDialog(
                MessageDialogCommonSymbol.Edit,
                "Rename Calculation".Localize(),
                "Please enter a new name for the calculation:".Localize(),
                name =>
                    {
                        // The old name is captured before assignment, because the Name setter may
                        // coerce the input and the log needs both the old and the new name.
                        var oldName = Name;
                        Name = name;
                        Parent.Step.ProductDefinition.LogRenameItem(new[] { Parent.Step.HeaderKey.ToLocalizableText(), oldName }, name);
                    },
                currentName: Name,
                existingNames: usedNames);
        }

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        public ICommand RemoveCommand { get; }
        /// <summary>
        /// Deletes every description of this group from the step, rebuilds the list, and selects a
        /// neighbouring item or the add-item entry.
        /// </summary>
        private void Remove()
        {
            var index = Parent.GetIndex();
            // The item count is read before removal: if an item follows, it moves into the same
            // index, otherwise the previous one is chosen. With 3 items, removing index 2 gives 3
            // > 3 false, so index 1 is selected; removing the only item gives -1.
            var selectIndex = Step.Calculations.Items.Count > index + 1 ? index : index - 1;

            // Warning; Model is not the same as those in Step.CalculationDescriptions since it's cloned and updated
            foreach (var description in Step.CalculationDescriptions.Where(x => x.CalculationName == Model[0].CalculationName).ToArray())
                Step.CalculationDescriptions.Remove(description);

            // Rebuilds the list items from the flat description list; the selection below indexes
            // into this rebuilt list.
            Step.Calculations.Update(Step.CalculationDescriptions);

            if (selectIndex > -1)
            {
                Step.Calculations.SelectedItem = Step.Calculations.Items[selectIndex];
            }
            else
            {
                // No calculation is left to select, so the add-item entry becomes selected.
                Step.Calculations.SelectedRegularOrCommandItem = Step.Calculations.AddItemModel;
            }

            Step.SetIsModified();
            // The removed group's outputs are no longer produced, so the available outputs are
            // recomputed.
            Step.OutputsCache.UpdateAllAndAvailableOutputs();

            // Update order display of multiplexed calculations
            foreach (var calculationDetails in Step.Calculations.Items.Select(x => x.Details).OfType<MultiplexedCalculationDetailsViewModel>())
                calculationDetails.UpdateModelsOrder();

            // Name still reads Model[0], which holds the removed descriptions, so the removed
            // calculation's name can still be logged.
            Parent.Step.ProductDefinition.LogRemoveItem(new[] { Parent.Step.HeaderKey.ToLocalizableText(), Name });
        }

        /// <summary>
        /// Gets the move up command.
        /// </summary>
        public ICommand MoveUpCommand { get; }
        /// <summary>
        /// Moving up is done as moving the previous item down, so the reordering math exists only
        /// in MoveDown.
        /// </summary>
        private void MoveUp()
        {
            // This relies on CanMoveUp: at index 0 the lookup would use index -1.
            Step.Calculations.Items[Parent.GetIndex() - 1].Details.MoveDown();
            UpdateCommands();
        }
        private bool CanMoveUp()
        {
            UpdateCanMove();
            return CanMoveUpInternal();
        }
        /// <summary>
        /// Source calculations are counted as a block that a non-source item may not pass. With 2
        /// source calculations, an item at index 2 cannot move up (2 &gt; 2 is false), but one at
        /// index 3 can. A missing Items list counts as 0.
        /// </summary>
        private bool CanMoveUpInternal()
        {
            if (Step == null) return false;
            var index = Parent.GetIndex();
            var baseIndex = Step.Calculations.Items?.Count(x => x.IsSourceCalculation) ?? 0;
            return !IsSourceCalculation && index > baseIndex;
        }

        /// <summary>
        /// Gets the move down command.
        /// </summary>
        public ICommand MoveDownCommand { get; }
        private void MoveDown()
        {
            // Position in the flat description list of the group's first description, found by
            // counting the entries in front of it; the group's descriptions are expected to sit
            // next to each other.
            var index = Step.CalculationDescriptions.TakeWhile(x => x.CalculationName != Model[0].CalculationName).Count();

            var nextIndex = Parent.GetIndex() + 1;
            // Number of descriptions in the following list item, or 1 if this item is last.
            var nextCount = Parent.List.Items.Count == nextIndex ? 1 : Parent.List.Items[nextIndex].Model.Count;

            int count = Model.Count;
            // Each pass moves the group's current first description to the last slot of the
            // combined range, which keeps the group's order. Example: index 4, Model.Count 2,
            // nextCount 3 gives target 8. After A1 moves, the list reads A2,B1,B2,B3,A1; after A2
            // moves, it reads B1,B2,B3,A1,A2.
            while (count-- > 0)
                Step.CalculationDescriptions.Move(index, index + Model.Count + nextCount - 1);

            // Rebuilds the list from the reordered descriptions, then marks the step modified and
            // refreshes the output availability, which can depend on order.
            Step.Calculations.Update(Step.CalculationDescriptions);
            Step.SetIsModified();
            Step.OutputsCache.UpdateAllAndAvailableOutputs();

            // Update order display of multiplexed calculations
            foreach (var calculationDetails in Step.Calculations.Items.Select(x => x.Details).OfType<MultiplexedCalculationDetailsViewModel>())
                calculationDetails.UpdateModelsOrder();

            // Logs the new position, read after the list has been rebuilt.
            Parent.Step.ProductDefinition.LogMoveItem(new[] { Parent.Step.HeaderKey.ToLocalizableText(), Name }, Parent.GetIndex());

            UpdateCommands();
        }
        private bool CanMoveDown()
        {
            UpdateCanMove();
            return CanMoveDownInternal();
        }
        private bool CanMoveDownInternal()
        {
            // Source calculations never move, and the last item in the list cannot move down.
            return !IsSourceCalculation && Step != null && Step.Calculations.Items.LastOrDefault() != Parent;
        }

        /// <summary>
        /// Model check result for the current state of the resulting buffer.
        /// </summary>
        public ModelCheckResultViewModel ModelCheckResult
        {
            // Holds the group's general check result, either from the refresh check or the
            // cross-sequence warning set in PerformModelCheck.
            get => _modelCheckResult;

            set
            {
                if (value == _modelCheckResult)
                    return;
                _modelCheckResult = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumerates the model check results.
        /// </summary>
        /// <returns>Model check results.</returns>
        public IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults()
        {
            // Always yields exactly one element, which may be null.
            yield return ModelCheckResult;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Refreshes the calculation description by pulling the latest parametrization and property settings from the production configuration.
        /// </summary>
        public void Refresh()
        {
            // Secondary descriptions receive a clone of the first description's options, so all of
            // them hold the same settings in separate objects.
            foreach (var calculationDescription in Model.Skip(1))
                calculationDescription.Options = Model[0].Options.Clone();
            // Runs backwards so the first description is handled last, after every other
            // description has been refreshed and written back.
            for (var i = Model.Count - 1; i >= 0; i--)
            {
                var description = Model[i];

                // Optional hooks on the step run before and after each refresh, and receive the
                // step and the description.
                Step.PreCalculationRefresh?.Invoke(Step, description);

                // The position is looked up before the refresh, because the refreshed description
                // is a new object that must replace the old one at the same slot.
                var index = Step.CalculationDescriptions.IndexOf(description);
                // The product ID is passed as a string so the provider can resolve
                // product-specific configuration.
                var refreshResult = Step.ConfigurationProvider.RefreshDescription(description, Step.ProductDefinition.Description.ProductID.ToString());
                Model[i] = description = refreshResult.UpdatedDescription;

                Step.PostCalculationRefresh?.Invoke(Step, description);

                Step.CalculationDescriptions[index] = description;

                // Update only properties and not inputs/outputs for all but first selected
                if (i == 0)
                {
                    // Points the property editor's item context at the refreshed description
                    // before the editor is rebuilt from its options.
                    PropertyEditor.CreateItemContext.CalculationDescription = description;
                    UpdatePropertiesInputsAndOutputs(refreshResult.ModelCheckResults);
                }
            }

            // Update available results
            Step.OutputsCache.UpdateAllAndAvailableOutputs();
        }

        /// <summary>
        /// Localization hook for each property editor item, which builds the category, label and
        /// description keys from the calculation type.
        /// </summary>
        private bool OnPropertyEditorItemLocalize(PropertyListItemViewModel item)
        {
            if (item.Model.Category != null)
            {
                switch (item.Model.Category)
                {
                    case nameof(PredictionPropertyCategories.CalibrationFile):
                    case nameof(PredictionPropertyCategories.Normalization):
                        // Calibration-file and normalization categories use the prediction keys
                        // whatever the calculation type is.
                        item.Category = $"Product_Calculation_PredictionProperties_{item.Model.Category}CategoryLabel".Localize();
                        break;
                    default:
                        // For calculation type T and category C the key is
                        // "Product_Calculation_TProperties_CCategoryLabel".
                        item.Category = $"Product_Calculation_{Model[0].CalculationType}Properties_{item.Model.Category}CategoryLabel".Localize();
                        break;
                }
            }

            item.Name = GetLocalizationKey(item.Model, "Label").Localize();
            item.Description = GetLocalizationKey(item.Model, "Description").Localize();

            return true;
        }

        private string GetLocalizationKey(IProperty property, string subKey)
        {
            // Properties in the calibration-file or normalization category are keyed under
            // Prediction. Example: property Foo with subKey "Label" in the normalization category
            // gives "Product_Calculation_PredictionProperties_FooInputFieldLabel".
            var calculationType = property.Category == nameof(PredictionPropertyCategories.Normalization) || property.Category == nameof(PredictionPropertyCategories.CalibrationFile) ? nameof(CalculationType.Prediction) : Model[0].CalculationType;
            return "Product_Calculation_" + calculationType + "Properties_" + property.Name + "InputField" + subKey;
        }

        private void OnPropertyEditorPropertyModified(object sender, PropertyChangedEventArgs e)
        {
            // NOTE the selection of properties may be bigger than the selection of models, if multiple properties with the same name exist
            // Copy value to collection when a property has been modified in the GUI
            var item = PropertyEditor.Properties.First(x => x.Model.Name == e.PropertyName);
            // First throws if no editor item has the changed property's name.
            var property = item.Model;
            var value = property.Value;

            // The edited value is written under the same option name into every description of the
            // group, not only the first one.
            foreach (var calculationDescription in Model)
                calculationDescription.Options[e.PropertyName].Value = value;

            // Log product property changes
            if (item is FilmLayerDefinitionCollectionPropertyViewModel collectionItem)
            {
                // Log path for layer edits; the layer index is shown 1-based, so LastChangedLayer
                // 0 is logged as "Layer 1".
                var prefix = new[] { Parent.Step.HeaderKey.ToLocalizableText(), Name, "Options".ToLocalizableText(), GetLocalizationKey(property, "Label").ToLocalizableText(), new LocalizableText("Layer {0}", collectionItem.LastChangedLayer + 1) };
                // The collection item records which command caused the change; add and remove
                // reset that marker to null after logging.
                if (collectionItem.LastChangeCommand == collectionItem.AddCommand)
                {
                    // Logs an empty material name if the new layer has no input material file.
                    var materialName = ((FilmLayerDefinitionCollection)collectionItem.Value)[collectionItem.LastChangedLayer].InputMaterialFile?.Name ?? "";
                    Parent.Step.ProductDefinition.LogAddItem(prefix, materialName, collectionItem.LastChangedLayer);
                    collectionItem.LastChangeCommand = null;
                }
                else if (collectionItem.LastChangeCommand == collectionItem.RemoveCommand)
                {
                    Parent.Step.ProductDefinition.LogRemoveItem(prefix);
                    collectionItem.LastChangeCommand = null;
                }
                else if (collectionItem.LastChangeCommand == collectionItem.EditCommand)
                {
                    var layer = collectionItem.Layers.Items[collectionItem.LastChangedLayer];
                    var newValue = new LocalizableText(false, "{0} / {1}", layer.Name, layer.Info);
                    Parent.Step.ProductDefinition.LogSimplePropertyChange(prefix, newValue);
                }
            }
            else
            {
                // Non-layer properties are logged as a plain value change under the calculation's
                // options path.
                Parent.Step.ProductDefinition.LogSimplePropertyChange(new[] { Parent.Step.HeaderKey.ToLocalizableText(), Name, "Options".ToLocalizableText(), GetLocalizationKey(property, "Label").ToLocalizableText() }, value);
            }

            // Refresh sends the changed options back to the configuration provider, which can
            // change the descriptions, inputs, outputs and check results.
            Step.SetIsModified();
            Refresh();
        }

        /// <summary>
        /// Updates the properties, inputs and outputs.
        /// </summary>
        /// <param name="modelCheckResults">Model check results returned by the refresh call.</param>
        protected virtual void UpdatePropertiesInputsAndOutputs(ModelCheckResult[] modelCheckResults)
        {
            // Update properties
            PropertyEditor.Update(Model[0].Options);

            // Keeps only the results that come from properties; this stays null when the refresh
            // returned no results, and the block below then clears all property results.
            var propertyCheckResults = modelCheckResults?.Where(x =>
                CalculationDescription.IsModelCheckResultPropertySource(x.Source)).ToArray();

            if (PropertyEditor.Properties != null)
            {
                foreach (var property in PropertyEditor.Properties)
                    property.UpdateCommands();

                if (propertyCheckResults == null)
                {
                    foreach (var item in PropertyEditor.Properties)
                        item.ModelCheckResult = null;
                }
                else
                {
                    foreach (var item in PropertyEditor.Properties)
                    {
                        // Each property takes the first result whose decoded source path equals
                        // its name; Parent.Select is passed as the callback for the result view
                        // model.
                        item.ModelCheckResult = ModelCheckResultViewModel.Create(propertyCheckResults.FirstOrDefault(x => CalculationDescription.DecodePropertyPathFromModelCheckResultSource(x.Source) == item.Model.Name), Parent.Select);
                    }
                }
            }

            // Update inputs
            if (Inputs != null)
            {
                // The input list is rebuilt from the first description only and receives only the
                // input-sourced check results.
                Inputs.Update(Model[0].Inputs, modelCheckResults?.Where(x =>
                    CalculationDescription.IsModelCheckResultInputResultSource(x.Source)).ToArray());
                // A new view is created on each update, so any grouping added earlier does not
                // carry over.
                CategorizedInputs = Inputs.Items != null ? new ListCollectionView(Inputs.Items) : null;
                // Grouping is used only when the inputs have more than one distinct category; for
                // categories A and A the count is 1, so no grouping is added.
                HasInputCategories = CategorizedInputs != null && Model[0].Inputs.Select(x => x.Category).Distinct().Count() > 1;
                if (HasInputCategories)
                    CategorizedInputs?.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CalculationInputListItemViewModel.Category)));
            }

            // Update inputs and properties visibility
            HasPropertiesOrInputs = PropertyEditor.HasProperties || (Inputs != null && Inputs.HasItems);

            // Update outputs
            if (Outputs != null)
            {
                Outputs.Update(Model[0].Outputs);
                // The outputs view is built over the array returned here, not over the live items
                // collection.
                var listOfOutputs = Outputs.Items?.ToArrayLocked();
                CategorizedOutputs = listOfOutputs != null ? new ListCollectionView(listOfOutputs) : null;
                // Outputs are grouped by result category, again only when more than one distinct
                // category exists.
                HasOutputCategories = CategorizedOutputs != null && Model[0].Outputs.Select(x => x.Output.ResultCategory).Distinct().Count() > 1;
                if (HasOutputCategories)
                    CategorizedOutputs?.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CalculationOutputListItemViewModel.Category)));
            }

            // The general result is applied last, after properties, inputs and outputs are
            // current.
            UpdateModelCheckResult(modelCheckResults);
        }

        /// <summary>
        /// Updates the model check result.
        /// </summary>
        /// <param name="modelCheckResults">Model check results returned by the refresh call.</param>
        protected void UpdateModelCheckResult(ModelCheckResult[] modelCheckResults)
        {
            // Only the first general-source result is used; any others are ignored.
            var result = modelCheckResults?.FirstOrDefault(x => CalculationDescription.IsModelCheckResultGeneralSource(x.Source));
            if (result != null && (result.Message == "Product_Calculation_InputAllConstant" || result.Message == "Product_Calculation_NoInputDefined"))
            {
                if (CALREFEN.Toolkit.UserInterface.IsInProcess)
                {
                    // Do not show notice in UM as it is caused by generic inputs, not the input we're working on
                    result = null;
                }
            }

            // Parent.Select is passed to the result view model as its callback; no general result
            // leaves ModelCheckResult null.
            ModelCheckResult = result != null ? new ModelCheckResultViewModel(result, Parent.Select) : null;
        }

        /// <summary>
        /// Localizes the UI text contained within this view.
        /// </summary>
        public void Localize()
        {
            // The parent list item is localized first, then the Title is rebuilt from the first
            // description's current name.
            Parent.Localize();
            Title = new LazyLocalizationString(Model[0].CalculationName);
        }

        /// <summary>
        /// Updates from the other model.
        /// </summary>
        public virtual void Update()
        {
            // Passes the update to each input item; properties and outputs are not touched here.
            if (Inputs?.Items != null)
            {
                foreach (var input in Inputs.Items)
                    input.Update();
            }
        }
        #endregion

        #region Methods (IViewModel)
        /// <summary>
        /// Inputs are checked first, so their fresh results count in the error and warning flags
        /// computed at the end.
        /// </summary>
        public virtual void PerformModelCheck(out bool hasErrors, out bool hasWarnings)
        {
            // Update inputs model check results
            var inputs = Inputs?.Items;
            if (inputs != null)
            {
                foreach (var item in inputs)
                    item.PerformModelCheck();
            }

            // Update cross sequence result usage warning
            if (CALREFEN.Toolkit.UserInterface.IsInProcess && (ModelCheckResult == null || ModelCheckResult.Model.Message == "Product_Calculation_Warning_ResultsFromMultipleSequencesUsed"))
            {
                // Result IDs of all inputs that consume an output; the list stays null when there
                // are no inputs.
                var inputResultIds = inputs?.Where(x => x.Model.Output != null).Select(x => x.Model.Output.ResultID).ToList();
                // _id identifies this view model to the outputs cache for this check.
                ModelCheckResult = Step.OutputsCache.CheckAllResultsProducedByAtLeastOneSequence(inputResultIds, "Product_Calculation_Warning_ResultsFromMultipleSequencesUsed", _id);
            }

            // Get overall check result
            hasErrors = PropertyEditor.Properties?.Any(x => x.ModelCheckResult?.Type == ModelCheckResultType.Error) == true ||
                        inputs?.Any(x => x.ModelCheckResult?.Type == ModelCheckResultType.Error) == true ||
                        ModelCheckResult?.Type == ModelCheckResultType.Error;

            // The same rule applied to warnings; a group can report errors and warnings at once.
            hasWarnings = PropertyEditor.Properties?.Any(x => x.ModelCheckResult?.Type == ModelCheckResultType.Warning) == true ||
                          inputs?.Any(x => x.ModelCheckResult?.Type == ModelCheckResultType.Warning) == true ||
                          ModelCheckResult?.Type == ModelCheckResultType.Warning;
        }
        #endregion
    }
}
