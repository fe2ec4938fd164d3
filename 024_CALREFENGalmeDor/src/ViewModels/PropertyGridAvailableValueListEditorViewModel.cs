/*
 * Property-grid editor that offers a descriptor's available values as a list and keeps the
 * selected item and the descriptor's Value in step both ways. It listens weakly for the
 * descriptor's "AvailableValues" and "Value" changes, then rebuilds the list or reselects.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using CALREFEN.GalmeDor.Base;
  using CALREFEN.GalmeDor.ViewModels;
  using CALREFEN.UI.Base;

  public class PropertyGridAvailableValueListEditorViewModel : PropertyGridEditorViewModel, IWeakEventListener
  {
    private PropertyGridAvailableValueListEditorAvailableValueItemViewModel[] _items;
    private PropertyGridAvailableValueListEditorAvailableValueItemViewModel _selectedItem;

    public PropertyGridAvailableValueListEditorAvailableValueItemViewModel[] Items
    {
      get
      {
        return _items;
      }
      set
      {
        if (value == _items)
          return;

        _items = value;
        OnPropertyChanged("Items");
      }
    }

    private void UpdateItems()
    {
      // Clearing first leaves Descriptor.Value alone, since the setter writes only non-null
      // selections; a null AvailableValues yields an empty list.
      SelectedItem = null;
      Items =
        (from x in Descriptor.AvailableValues ?? new object[0]
         select new PropertyGridAvailableValueListEditorAvailableValueItemViewModel(x)).ToArray();

      UpdateSelectedItem();
    }

    public PropertyGridAvailableValueListEditorAvailableValueItemViewModel SelectedItem
    {
      get
      {
        return _selectedItem;
      }
      set
      {
        if (value == _selectedItem)
          return;

        _selectedItem = value;
        OnPropertyChanged("SelectedItem");

        // Writing Value raises "Value", which reselects this same item; the equality guard above
        // ends that round trip.
        if (SelectedItem != null)
        {
          Descriptor.Value = SelectedItem.Value;
        }
      }
    }

    private void UpdateSelectedItem()
    {
      // == matches identical references and two nulls, and Equals matches equal boxed values such
      // as two separately boxed 5s. With no match SelectedItem becomes null and the descriptor
      // keeps its value; among equal items the first wins.
      SelectedItem = Items.FirstOrDefault(x => (x.Value == Descriptor.Value) || ((x.Value != null) && x.Value.Equals(Descriptor.Value)));
    }

    public PropertyGridAvailableValueListEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
      : base(descriptor)
    {
      // The list is built before the listeners are added, so the initial selection does not pass
      // through ReceiveWeakEvent.
      UpdateItems();

      PropertyChangedEventManager.AddListener(descriptor, this, "AvailableValues");
      PropertyChangedEventManager.AddListener(descriptor, this, "Value");
    }

    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      var ee = (PropertyChangedEventArgs)e;

      if (sender == Descriptor)
      {
        if (ee.PropertyName == "Value")
          UpdateSelectedItem();
        else if (ee.PropertyName == "AvailableValues")
          UpdateItems();
      }

      return true;
    }
  }
}
