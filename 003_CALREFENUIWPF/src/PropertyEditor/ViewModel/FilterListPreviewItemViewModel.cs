/*
 * Preview page of the filter list. It offers the list's filter panels in a simple list box and
 * plots the elements of the chosen panel in a line graph. The graph is refreshed when the box
 * selection changes and when this page itself becomes selected.
 */
using System.Linq;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Controls;
using System;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Manage inpput for preview list items
/// </summary>
public class FilterListPreviewItemViewModel : FilterListItemViewModel
{
    #region Public Properties

    public FilterListViewModel Model { get; private set; }

    public SimpleListBoxViewModel Configuration { get; private set; }

    public LineGraphViewModel Graph { get; private set; }

    #endregion
    
    #region Protected and Private Methods
    public FilterListPreviewItemViewModel(FilterListViewModel configuration) : base("FilterPreview")
    {
        Graph = new LineGraphViewModel();
        Update(configuration);
    }

    public void Update(FilterListViewModel model)
    {
        Model = model;

        Update();
    }

    private void OnSelectedItemChanged(object sender, EventArgs e)
    {
        UpdateGraph();
    }

    protected override void OnIsSelectedChanged()
    {
        UpdateGraph();
    }

    private void UpdateGraph()
    {
        // No selection, or a selected value that is not a panel, gives null, which clears the
        // graph's elements.
        var listItem = Configuration.SelectedItem?.Value as FilterListConfigurationItemViewModel;

        if (listItem == null)
        {
            Graph.FilterElements = null;
        }
        else
        {
            Graph.FilterElements = listItem.Model.Elements;
            // The bounds come from the elements together with the graph's current spectrum.
            Graph.SetBounds(FilterHelper.GetBounds(Graph.FilterElements, Graph.FilterSpectrum));
        }
    }

    public void Update()
    {
        if (Configuration != null)
        {
            // Unsubscribes from the old box so it no longer drives the graph once it is replaced.
            Configuration.SelectedItemChanged -= OnSelectedItemChanged;
        }

        // Only FilterListConfigurationItemViewModel entries are listed, so the preview never lists
        // itself. The box is a snapshot of the list's items at this moment.
        this.Configuration = new SimpleListBoxViewModel()
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>(this.Model.Items.OfType<FilterListConfigurationItemViewModel>().Select(
                x => new SimpleListBoxItemViewModel()
                {
                    Value = x
                })),
        };

        // The handler is attached before the initial selection, so that if the selection raises
        // SelectedItemChanged, the graph follows it.
        Configuration.SelectedItemChanged += OnSelectedItemChanged;
        Configuration.SelectedItem = Configuration.Items.FirstOrDefault();
    }

    #endregion
}
