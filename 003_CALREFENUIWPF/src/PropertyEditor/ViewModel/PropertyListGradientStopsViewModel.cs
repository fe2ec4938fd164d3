using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

using Math = System.Math;

/// <summary>
/// View model for the <see cref="GradientStop"/> struct.
/// </summary>
public class GradientStopListItemViewModel : ListItemViewModelBase<GradientStopListViewModel, GradientStopListItemViewModel>
{
    private Color _color;

    /// <summary>
    /// Gets the model.
    /// </summary>
    public GradientStop Model { get; private set; }
    
    /// <summary>
    /// Gets or sets the color.
    /// </summary>
    public Color Color
    {
        get => _color;
        set
        {
            if (value == _color)
            {
                return;
            }

            _color = value;
            // GradientStop is rebuilt from the current colour and offset, and the list is notified
            // so its Stops collection is refreshed.
            Model = new GradientStop(Color, Offset);
            OnPropertyChanged();
            List.InvokeItemChanged();
        }
    }

    private double _offset;

    /// <summary>
    /// Gets or sets the offset.
    /// </summary>
    public double Offset
    {
        get => _offset;
        set
        {
            if (value == _offset)
            {
                return;
            }

            _offset = value;
            Model = new GradientStop(Color, Offset);
            OnPropertyChanged();
            List.InvokeItemChanged();
        }
    }

    /// <summary>
    /// Gets the select command.
    /// </summary>
    public RelayCommand SelectCommand { get; private set; }

    /// <summary>
    /// Updates this item.
    /// </summary>
    /// <param name="model">The model to apply.</param>
    public void Update(GradientStop model)
    {
        // Update writes the fields directly and raises notifications without calling
        // List.InvokeItemChanged. The constructor relies on this, since the item belongs to no
        // list yet.
        Model = model;
        if (_color != Model.Color)
        {
            _color = Model.Color;
            OnPropertyChanged(nameof(Color));
        }
        if (_offset != Model.Offset)
        {
            _offset = Model.Offset;
            OnPropertyChanged(nameof(Offset));
        }
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="GradientStopListItemViewModel"/> class.
    /// </summary>
    public GradientStopListItemViewModel(GradientStop model)
    {
        Update(model);
    }
}

/// <summary>
/// Represents the view model of a list of gradient stops.
/// </summary>
public class GradientStopListViewModel : ListViewModelBase<GradientStopListViewModel, GradientStopListItemViewModel>
{
    /// <summary>
    /// Gets the stops.
    /// </summary>
    public GradientStopCollection Stops => ToStopsCollection();

    private ColorInterpolationMode _interpolation;

    /// <summary>
    /// Gets or sets the interpolation.
    /// </summary>
    public ColorInterpolationMode Interpolation
    {
        get => _interpolation;
        private set
        {
            if (value == _interpolation)
            {
                return;
            }

            _interpolation = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Occurs when the item value changes.
    /// </summary>
    public event EventHandler ItemChanged;

    /// <summary>
    /// Raising the change for Stops makes bindings build a new collection through
    /// ToStopsCollection.
    /// </summary>
    internal void InvokeItemChanged()
    {
        ItemChanged?.Invoke(this, EventArgs.Empty);
        OnPropertyChanged(nameof(Stops));
    }
    
    /// <summary>
    /// Gets the select previous command.
    /// </summary>
    public RelayCommand SelectPreviousCommand { get; private set; }

    private void SelectPrevious()
    {
        // "Previous" means the next lower offset, so items are sorted descending and the index
        // moves forward. CanSelectPrevious keeps the selection off the lowest-offset item.
        var itemsByOffset = Items.OrderByDescending(x => x.Offset).ToList();
        if (SelectedItem == null)
        {
            SelectedItem = itemsByOffset.FirstOrDefault();
        }
        else
        {
            var idx = itemsByOffset.IndexOf(SelectedItem);
            SelectedItem = itemsByOffset[idx + 1];
        }

        InvokeItemChanged();
        this.UpdateCommands();
    }

    private bool CanSelectPrevious()
    {
        // With no items, LastOrDefault is null. This equals a null selection, so both commands
        // stay disabled on an empty list.
        return Items != null && Items.OrderByDescending(x => x.Offset).LastOrDefault() != SelectedItem;
    }
    
    /// <summary>
    /// Gets the select next command.
    /// </summary>
    public RelayCommand SelectNextCommand { get; private set; }

    private void SelectNext()
    {
        var itemsByOffset = Items.OrderBy(x => x.Offset).ToList();
        if (SelectedItem == null)
        {
            SelectedItem = itemsByOffset.FirstOrDefault();
        }
        else
        {
            var idx = itemsByOffset.IndexOf(SelectedItem);
            SelectedItem = itemsByOffset[idx + 1];
        }

        InvokeItemChanged();
        this.UpdateCommands();
    }

    private bool CanSelectNext()
    {
        return Items != null && Items.OrderBy(x => x.Offset).LastOrDefault() != SelectedItem;
    }

    /// <summary>
    /// Gets the remove command.
    /// </summary>
    public RelayCommand RemoveCommand { get; private set; }

    private void Remove()
    {
        var itemsByOffset = Items.OrderBy(x => x.Offset).ToList();
        if (SelectedItem == null)
        {
            // With no selection, the stop with the highest offset is removed.
            Items.Remove(itemsByOffset.Last());
        }
        else
        {
            var idx = itemsByOffset.IndexOf(SelectedItem);
            Items.Remove(SelectedItem);
            if (Items.Any())
            {
                itemsByOffset = Items.OrderBy(x => x.Offset).ToList();
                // After a removal, the stop now at the same sorted position is selected. When the
                // last stop was removed, the new last stop is selected instead.
                SelectedItem = itemsByOffset[Math.Min(Items.Count - 1, idx)];
            }
        }
        InvokeItemChanged();
        this.UpdateCommands();
    }

    private bool CanRemove()
    {
        return Items != null && Items.Any();
    }
    
    /// <summary>
    /// Adds a new gradient stop at the specified <paramref name="offset"/>.
    /// </summary>
    /// <param name="offset">The offset.</param>
    public void AddNewAt(double offset)
    {
        // The neighbours are the closest stops at or below and at or above the new offset. A stop
        // at exactly that offset is both, and its colour is copied.
        var stopBefore = Items.OrderByDescending(x => x.Offset).FirstOrDefault(x => x.Offset <= offset); // the stop's offset before the new item
        var stopAfter = Items.OrderBy(x => x.Offset).FirstOrDefault(x => x.Offset >= offset); // the stop's offset after the new item
        var color = Colors.DimGray;
        if (stopBefore != null && stopAfter != null)
        {
            if (stopBefore == stopAfter || stopBefore.Offset == stopAfter.Offset)
            {
                color = stopAfter.Color;
            }
            else
            {
                var offsetDiff = stopAfter.Offset - stopBefore.Offset;
                var percentBefore = (float)((offset - stopBefore.Offset) / offsetDiff);
                var percentAfter = (float)((stopAfter.Offset - offset) / offsetDiff);

                // This blends the two colours linearly by distance. Example: neighbours at 0.2 and
                // 0.6 with a new stop at 0.3 give 75% of the lower colour and 25% of the upper
                // colour. Color multiplication and addition also scale the alpha channel.
                color = (stopBefore.Color * percentAfter) + (stopAfter.Color * percentBefore);
            }
        }
        else if (stopBefore != null)
        {
            color = stopBefore.Color;
        }
        else if (stopAfter != null)
        {
            color = stopAfter.Color;
        }

        // New stops are appended in insertion order, not sorted by offset. Navigation sorts on its
        // own. With no stops at all, the new stop is dim gray.
        var newValue = new GradientStopListItemViewModel(new GradientStop(color, offset));
        Items.Add(newValue);
        SelectedItem = newValue;
        
        InvokeItemChanged();
        this.UpdateCommands();
    }

    /// <summary>
    /// Updates this list view model.
    /// </summary>
    /// <param name="gradientStops">The gradient stops to insert.</param>
    /// <param name="colorInterpolationMode">The color interpolation mode to use.</param>
    public void Update(GradientStopCollection gradientStops, ColorInterpolationMode colorInterpolationMode)
    {
        // The selection is kept by its index, because item instances may be replaced. If that
        // index is now past the end, the last item is selected instead.
        var selectedIndex = SelectedItem != null ? Items.IndexOf(SelectedItem) : -1;
        
        // Replace items
        ListUpdateHelper.UpdateItems(
            Items,
            items => Items = items,
            gradientStops,
            (x, y) => x.Color == y.Color &&
                      x.Offset == y.Offset,
            listItemViewModel => listItemViewModel.Model,
            x => new GradientStopListItemViewModel(x),
            (item, model) => item.Update(model)
        );

        if (Items == null)
        {
            Items = new UIObservableCollection<GradientStopListItemViewModel>();
        }
        
        Interpolation = colorInterpolationMode;
        SelectedItem = selectedIndex == -1 ? Items.FirstOrDefault() : 
                       selectedIndex >= Items.Count ? Items.LastOrDefault() : Items[selectedIndex];
    }
    
    /// <summary>
    /// Gets the stop collection.
    /// </summary>
    /// <returns>A gradient stop collection object.</returns>
    public GradientStopCollection ToStopsCollection()
    {
        // The collection follows item order, not offset order.
        return new GradientStopCollection(Items.Select(x => x.Model));
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="GradientStopListViewModel"/> class.
    /// </summary>
    public GradientStopListViewModel()
    {
        Items = new UIObservableCollection<GradientStopListItemViewModel>();
            
        SelectPreviousCommand = new RelayCommand(SelectPrevious, CanSelectPrevious);
        SelectNextCommand = new RelayCommand(SelectNext, CanSelectNext);
        RemoveCommand = new RelayCommand(Remove, CanRemove);
    }
}
