/*
 * Configuration panel for one filter. It mirrors the filter's elements as gate, wall or spectrum
 * item view models and offers a command to add each kind. Every add or delete changes the filter
 * model and the visible list together, then reports a modification through
 * List.Parent.List.Parent. The panel is also the Parent of its element list, and element items
 * delete themselves through it.
 */
using System.Windows.Input;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Product.Filter;
using Filter = CALREFEN.Toolkit.Product.Filter;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Describes the configuration panel of a <see cref="Filter"/>
/// </summary>
public class FilterListConfigurationItemViewModel : FilterListItemViewModel, IFilterListConfigurationItemViewModel
{
    #region Initializing and Disposing

    /// <summary> initializing class members </summary>
    public FilterListConfigurationItemViewModel(Filter.Filter filter) : base(filter.PreProcessType.ToDescription())
    {
        // Elements must exist before Update(filter) runs, because Update fills its Items.
        Elements = new FilterElementListViewModel(this);

        AddGateElementCommand = new RelayCommand(OnAddGateElement);
        AddWallElementCommand = new RelayCommand(OnAddWallElement);
        AddSpectrumElementCommand = new RelayCommand(OnAddSpectrumElement);

        Update(filter);
    }

    #endregion

    #region Public Properties

    public Filter.Filter Model { get; private set; }

    public FilterElementListViewModel Elements { get; private set; }

    #endregion

    #region Public Methods

    public void Update(Filter.Filter filter)
    {
        Model = filter;

        Update();
    }

    public void Update()
    {
        // Rebuilds the whole list from the model. Elements of any other type get no item and are
        // not shown.
        Elements.Items.Clear();

        foreach (var element in this.Model.Elements)
        {
            if (element is FilterGateElement gateElement)
            {
                Elements.Items.Add(new FilterGateListItemViewModel(gateElement));
            }
            else if (element is FilterWallElement wallElement)
            {
                Elements.Items.Add(new FilterWallListItemViewModel(wallElement));
            }
            else if (element is FilterSpectrumElement spectrumElement)
            {
                Elements.Items.Add(new FilterSpectrumListItemViewModel(spectrumElement));
            }
        }
    }

    #endregion

    public ICommand AddGateElementCommand { get; private set; }
    private void OnAddGateElement()
    {
        var element = new FilterGateElement();
        this.Model.Add(element);
        this.Elements.Items.Add(new FilterGateListItemViewModel(element));

        // List.Parent is the FilterListPropertyViewModel. Its List.Parent receives the
        // modification, named after that property's model.
        this.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.Model.Name);
    }

    public ICommand AddWallElementCommand { get; private set; }
    private void OnAddWallElement()
    {
        var element = new FilterWallElement();
        this.Model.Add(element);
        this.Elements.Items.Add(new FilterWallListItemViewModel(element));

        this.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.Model.Name);
    }
    
    public ICommand AddSpectrumElementCommand { get; private set; }
    private void OnAddSpectrumElement()
    {
        var element = new FilterSpectrumElement();
        this.Model.Add(element);
        this.Elements.Items.Add(new FilterSpectrumListItemViewModel(element));

        this.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.Model.Name);
    }

    #region Public Methods

    public void DeleteElement(FilterElementListItemViewModel item)
    {
        // Removal by reference works because each item wraps the same element instance that the
        // filter holds, both in Update and in the add commands.
        this.Model.Elements.Remove(item.Model);
        this.Elements.Items.Remove(item);

        this.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.Model.Name);
    }

    #endregion


    #region IFilterListConfigurationItemViewModel

    /// <summary>
    /// Exposes the inherited List so element items can reach the filter list through the interface.
    /// </summary>
    FilterListViewModel IFilterListConfigurationItemViewModel.List => List;

    #endregion

}
