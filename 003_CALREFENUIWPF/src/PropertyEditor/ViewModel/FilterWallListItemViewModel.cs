/*
 * Wall element entry that also hosts its own list of gate points, each edited by a
 * FilterGateListItemViewModel. It is the Parent of that nested list, so points delete themselves
 * through it. Its interface List forwards to the filter list of the panel holding the wall, so
 * gate items reach the owning property by the same chain as top-level gates.
 */
using System.Windows.Input;
using CALREFEN.Toolkit.Product.Filter;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Describe a <see cref="FilterWallElement"/> in a list
/// </summary>
public class FilterWallListItemViewModel : FilterElementListItemViewModel, IFilterListConfigurationItemViewModel
{
    #region Initializing and Disposing

    /// <summary> initializing class members </summary>
    public FilterWallListItemViewModel(FilterWallElement model) : base(model)
    {
        // Created before Update(model) runs, because Update fills its Items.
        Elements = new FilterElementListViewModel(this);

        AddCommand = new RelayCommand(OnAdd);

        Update(model);
    }

    #endregion

    #region Public Methods

    public void Update(FilterWallElement model)
    {
        Model = model;

        Update();
    }

    public void Update()
    {
        // Replaces the collection rather than clearing it, and turns every point into a gate item.
        Elements.Items = new UIObservableCollection<FilterElementListItemViewModel>();

        foreach (var element in this.Model.Points)
        {
            Elements.Items.Add(new FilterGateListItemViewModel(element));
        }
    }

    #endregion

    #region Public Properties

    public FilterWallElement Model { get; private set; }

    public FilterElementListViewModel Elements { get; private set; }

    #endregion

    #region Public Methods

    public void DeleteElement(FilterElementListItemViewModel item)
    {
        // The cast holds because all nested items wrap FilterGateElement points.
        this.Model.Points.Remove(item.Model as FilterGateElement);
        this.Elements.Items.Remove(item);

        this.List.Parent.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.List.Parent.Model.Name);
    }

    #endregion

    #region IFilterListConfigurationItemViewModel

    FilterListViewModel IFilterListConfigurationItemViewModel.List => this.List.Parent.List;

    #endregion

    #region Commands

    public ICommand AddCommand { get; private set; }

    private void OnAdd()
    {
        var element = new FilterGateElement();
        this.Model.Points.Add(element);

        var item = new FilterGateListItemViewModel(element);
        this.Elements.Items.Add(item);

        // List.Parent here is the filter panel. Its interface List is the filter list, whose
        // Parent is the property that receives the modification.
        this.List.Parent.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.List.Parent.Model.Name);
    }

    #endregion
}
