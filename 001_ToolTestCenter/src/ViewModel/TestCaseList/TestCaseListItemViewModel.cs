/*
 * A row that mirrors one TestCase. The constructor and Update copy the model's header, category,
 * values, comparison operator and formatted strings into notifying properties, and wrap its error
 * message as localizable text. SuccessfullyChecked and Info read the model directly and raise no
 * notification of their own.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using Tool.TestCenter.TestCases;

namespace Tool.TestCenter.ViewModel.TestCaseList
{
  public class TestCaseListItemViewModel : ListItemViewModelBase<TestCaseListViewModel, TestCaseListItemViewModel>
  {
    /// <summary>
    /// Replaced only through Update, which copies the new model's values at the same time.
    /// </summary>
    public TestCase Model { get; private set; }

    private LazyLocalizationString _errorMessage;
    private LazyLocalizationString _header;
    private LazyLocalizationString _category;
    private double _actual;
    private double _nominal;
    private string _formattedNominal;
    private string _formattedActual;
    private string _comparisonOperator;

    public LazyLocalizationString ErrorMessage
    {
      get => _errorMessage;
      set
      {
        if (_errorMessage == value) return;
        _errorMessage = value;
        OnPropertyChanged();
      }
    }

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

    public LazyLocalizationString Category
    {
      get => _category;
      set
      {
        if (value == _category) return;
        _category = value;
        OnPropertyChanged();
      }
    }

    public double Actual
    {
      get => _actual;
      set
      {
        // Changes smaller than 0.0001 are ignored. For example, going from 1.0 to 1.00005 raises
        // no notification.
        if (Math.Abs(value - _actual) < 0.0001) return;
        _actual = value;
        OnPropertyChanged();
      }
    }

    public double Nominal
    {
      get => _nominal;
      set
      {
        if (Math.Abs(value - _nominal) < 0.0001) return;
        _nominal = value;
        OnPropertyChanged();
      }
    }

    public string FormattedNominal
    {
      get => _formattedNominal;
      set
      {
        // The formatted strings and the operator notify on every set, even when the value is
        // unchanged.
        _formattedNominal = value;
        OnPropertyChanged();
      }
    }

    public string FormattedActual
    {
      get => _formattedActual;
      set
      {
        _formattedActual = value;
        OnPropertyChanged();
      }
    }

    public string ComparisonOperator
    {
      get => _comparisonOperator; 
      set
      {
        _comparisonOperator = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Always reflects the current model, but a binding does not learn of a change until another
    /// notification triggers a re-read.
    /// </summary>
    public bool SuccessfullyChecked 
    {
      get => Model.SuccessfullyChecked;
    }

    public string Info
    {
      get => Model.Info;
    }

    public TestCaseListItemViewModel(TestCase model)
    {
      Update(model);
    }

    public virtual void Update(TestCase model)
    {
      Model = model;
      this.Header = new(Model.Header);
      this.Category = new(Model.Category);
      this.Actual = Model.Actual;
      this.Nominal = Model.Nominal;
      this.ComparisonOperator = Model.ComparisonOperator;
      this.FormattedNominal = Model.FormattedNominal;
      this.FormattedActual = Model.FormattedActual;
      
      // A null error message leaves the ErrorMessage from an earlier Update in place.
      if (Model.ErrorMessage != null)
      {
        // Text that is already encoded is passed through as is, so it is not encoded a second
        // time.
        this.ErrorMessage = new(Model.ErrorMessage.IsEncodedLocalizableText() ? Model.ErrorMessage : Model.ErrorMessage.ToLocalizableText());
      }
    }
  }
}
