/*
 * Represents one calculation in the step's list, backed by all CalculationDescriptions that share
 * a calculation name. The first description supplies the name, the type and the source/database
 * classification. A details view model is created once in the constructor. Its multiplexed variant
 * is used when the calculation type appears in the step's multiplex list. Update refreshes the
 * name, localized type and details, and PerformModelCheck copies the error and warning flags
 * reported by the details.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
  public class CalculationListItemViewModel : ListItemViewModelBase<CalculationListViewModel, CalculationListItemViewModel>, ILocalizableViewModel
  {
    private LazyLocalizationString _name;
    private string _type;
    private bool _hasErrors;
    private bool _hasWarnings;

    public List<CalculationDescription> Model { get; internal set; }

    public ProductPageCalculationStepViewModel Step { get; set; }

    public LazyLocalizationString Name
    {
      get => _name;

      private set
      {
        if (value == _name)
        {
          return;
        }

        _name = value;
        OnPropertyChanged();
      }
    }

    public string Type
    {
      get => _type;

      private set
      {
        if (value == _type)
        {
          return;
        }

        _type = value;
        OnPropertyChanged();
      }
    }

    public CalculationDetailsViewModel Details { get; }

    public bool HasErrors
    {
      get => _hasErrors;

      set
      {
        if (value == _hasErrors)
        {
          return;
        }

        _hasErrors = value;
        OnPropertyChanged();
      }
    }

    public bool HasWarnings
    {
      get => _hasWarnings;

      set
      {
        if (value == _hasWarnings)
        {
          return;
        }

        _hasWarnings = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Depends only on the first description's type, which is one reason every method here expects
    /// Model to hold at least one entry.
    /// </summary>
    public bool IsSourceCalculation => Step.SourceCalculationTypes.Contains(Model[0].CalculationType);
    
    public bool IsDatabaseImportCalculation
    {
      get
      {
        // Only the first output is inspected; a calculation with no outputs, or whose first output
        // has no result, counts as not a database import.
        var firstOutput = Model[0].Outputs.FirstOrDefault();
        if (firstOutput == null)
        {
          return false;
        }
        return firstOutput.Output?.ResultSourceType == ResultSourceType.Database;
      }
    }

    public int GetIndex()
    {
      // Returns -1 when the item is detached or the list has no items.
      return List?.Items?.IndexOf(this) ?? -1;
    }

    public void Update()
    {
      Name = new LazyLocalizationString(Model[0].CalculationName);
      Localize();
      // The details are refreshed after the name and type, which they may display.
      Details.Update();
    }

    public void Update(List<CalculationDescription> model)
    {
      Model = model;
      Update();
    }

    public void PerformModelCheck()
    {
      // The details compute both flags, and this item only mirrors them for the list display.
      Details.PerformModelCheck(out var hasErrors, out var hasWarnings);
      HasErrors = hasErrors;
      HasWarnings = hasWarnings;
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    public CalculationListItemViewModel(List<CalculationDescription> model, ProductPageCalculationStepViewModel step)
    {
      Model = model;
      Step = step;
      // A null multiplex list also selects the plain details view model, because the comparison is
      // against true.
      Details = ProductPageCalculationStepViewModel.MultiplexCalculationTypes?.Contains(model[0].CalculationType) != true
        ? new CalculationDetailsViewModel(model, this, step)
        : new MultiplexedCalculationDetailsViewModel(model, this, step);
      Update(model);
    }

    public void Localize()
    {
      // The type is localized from a key built from the type, so calling Localize again after a
      // language change refreshes Type.
      Type = ("Product_Calculation_" + Model[0].CalculationType + "_Name").Localize();
    }
  }
}
