/*
 * View model for a filter list property. It ensures the model has one filter per
 * FilterPreProcessType and keeps one configuration panel per filter plus a single preview page.
 * Repeated Update calls reuse panels matched by pre-process type instead of rebuilding them.
 */
using System;
using System.Linq;
using CALREFEN.Toolkit.Product.Filter;
using Filter = CALREFEN.Toolkit.Product.Filter;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Represent the FilterList in the PropertyEditor 
/// </summary>
public class FilterListViewModel : ListViewModelBase<FilterListViewModel, FilterListItemViewModel>
{
    #region Initializing and Disposing

    /// <summary> initializing empty class members </summary>
    public FilterListViewModel()
    {
        Items = new UIObservableCollection<FilterListItemViewModel>();
    }

    /// <summary> initializing class members </summary>
    public FilterListViewModel(FilterListPropertyViewModel parent, FilterList filterList) : this()
    {
        Update(parent, filterList);
    }

    #endregion

    #region Public Properties

    public FilterListPropertyViewModel Parent { get; private set; }

    public FilterList Model { get; private set; }

    #endregion

    #region Public Methodes

    public void Update(FilterListPropertyViewModel parent, FilterList filterList)
    {
        this.Parent = parent;
        this.Model = filterList;

        // Add all displayable filters
        foreach (FilterPreProcessType type in Enum.GetValues(typeof(FilterPreProcessType)))
        {
            // Adds a default filter for each enum value missing from the model, so the model
            // itself is extended. For example, with values A, B and C and only B present, filters
            // for A and C are added.
            if (Model.Filters.All(x => x.PreProcessType != type))
            {
                Model.Add(new Filter.Filter(type));
            }
        }

        Update();
    }

    public void Update()
    {
        foreach (var filter in this.Model.Filters)
        {
            // Panels are matched by pre-process type. A match is rebound to the new filter object;
            // otherwise a new panel is appended.
            var item = Items.OfType<FilterListConfigurationItemViewModel>().FirstOrDefault(x => x.Model.PreProcessType == filter.PreProcessType);
            if (item != null)
            {
                item.Update(filter);
            }
            else
            {
                Items.Add(new FilterListConfigurationItemViewModel(filter));
            }
        }

        // Add preview item
        if (!Items.OfType<FilterListPreviewItemViewModel>().Any())
        {
            // The preview is added after the panels, so the list box built in its constructor
            // already contains them.
            Items.Add(new FilterListPreviewItemViewModel(this));
        }

        // Select panel if no item is selected
        if (SelectedItem == null)
        {
            // The preview guarantees Items is non-empty here, so some entry is always chosen.
            SelectedItem = Items.FirstOrDefault();
        }
    }

    #endregion
}
