/*
 * Results step that holds a result list, built without a graph, and a single boolean property,
 * "IsDynamicResultSelectionEnabled", shown in the inherited property editor. The bool property
 * reads and writes that property editor's value. Edits to it, from the editor or from the setter,
 * are relayed as a property change plus the IsDynamicResultSelectionEnabledChanged event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
  public class EmbeddedViewItemEditorResultsStepViewModel : EmbeddedViewItemEditorOptionsStepViewModel
  {
    /// <summary>
    /// Dynamic selection is supported by default only in the Garmerio build.
    /// </summary>
    private bool _supportsDynamicResultSelection = UserInterface.IsGarmerio;

    public EmbeddedViewItemEditorResultsStepViewModel() : base("ViewItemEditorStepLabel_Results")
    {
      Results = new ResultListViewModel((ResultGraph)null);

      // The option starts as false; the getter and setter find it by name, so that name must match
      // in all three places.
      Properties.Properties.Update(new[] { new SimpleProperty("IsDynamicResultSelectionEnabled", typeof(bool), false) { Description = "IsDynamicResultSelectionEnabled_Description" } });
      Properties.Properties.PropertyModified += OnPropertyModified;
    }

    public ResultListViewModel Results { get; private set; }

    public bool SupportsDynamicResultSelection
    {
      get => _supportsDynamicResultSelection;
      set
      {
        if (value == _supportsDynamicResultSelection)
        {
          return;
        }
        _supportsDynamicResultSelection = value;
        OnPropertyChanged(nameof(SupportsDynamicResultSelection));
      }
    }

    public bool IsDynamicResultSelectionEnabled
    {
      get => (bool)Properties.Properties.Properties.First(x => x.Model.Name == "IsDynamicResultSelectionEnabled").Value;
      set
      {
        // Equal values return early. Notifications come only from OnPropertyModified, not from
        // this setter.
        if (value == IsDynamicResultSelectionEnabled)
        {
          return;
        }

        Properties.Properties.Properties.First(x => x.Model.Name == "IsDynamicResultSelectionEnabled").Value = value;
      }
    }
    /// <summary>
    /// Other property names are ignored, so only this option raises the event.
    /// </summary>
    private void OnPropertyModified(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsDynamicResultSelectionEnabled")
      {
        OnPropertyChanged(nameof(IsDynamicResultSelectionEnabled));
        InvokeIsDynamicResultSelectionEnabledChanged();
      }
    }

    public event EventHandler IsDynamicResultSelectionEnabledChanged;
    private void InvokeIsDynamicResultSelectionEnabledChanged()
    {
      IsDynamicResultSelectionEnabledChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
