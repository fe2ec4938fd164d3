/*
 * A single cell of a result-view grid. It holds the cell's position and span, a content view
 * model, selection and drag state, and click commands. When it is backed by a ViewItemSetting,
 * PropertyBindings copy Column, Row, the spans and ShowTrend from that setting, and a reactor
 * rebuilds the content whenever the setting's ResultType changes. The content itself is picked by
 * the shared static ContentUpdater. Assigning Content links result content back to this item,
 * recomputes IsEmpty, tells the owning View and refreshes commands, so View must be set before any
 * content is built.
 */
using System.Windows;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.TypeConversion;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
  public class ResultViewItemViewModel : ViewModelBase
  {
    private ResultViewViewModel _view;
    /// <summary>
    /// Shared counter for all instances; each constructor pre-increments it and keeps the result,
    /// so the first item gets ID 1.
    /// </summary>
    private static int _id;
    private int _columnSpan = 1;
    private int _rowSpan = 1;
    /// <summary>
    /// ID is assigned only after Update has built the content, so it is still 0 while that content
    /// is created and reported to the view.
    /// </summary>
    public ResultViewItemViewModel(ViewItemSetting model, ResultViewViewModel view)
    {
      Model = model;
      View = view;
      Update(model);

      ID = _id += 1;
    }

    /// <summary>
    /// Constructor for a cell with no setting; the position is stored directly and content is built
    /// with context commands disabled.
    /// </summary>
    public ResultViewItemViewModel(ResultViewViewModel view, int row, int column, int rowSpan = 1,int columnSpan=1)
    {
      View = view;

      Row = row;
      Column = column;
      RowSpan = rowSpan;
      ColumnSpan = columnSpan;

      UpdateContent(false);

      ID = _id += 1;
    }

    public ViewItemSetting Model { get; private set; }

    /// <summary>
    /// If the current content is result content for the same setting, it is updated in place and
    /// the bindings are kept. Otherwise the bindings and reactor are rebuilt, and the content is
    /// rebuilt with the old content's ContextCommandsEnabled carried over (false when there was
    /// none).
    /// </summary>
    public void Update(ViewItemSetting model)
    {
      var content = Content as ResultViewItemResultViewModelBase;
      if (content != null && Model == model)
      {
        content.Update(model);
        return;
      }

      Model = model;
      if (Model != null)
      {
        // The same property name is used on both sides, so the setting must expose Column, Row,
        // ColumnSpan, RowSpan and ShowTrend under those names.
        _bindings = new[]
                    {
                      new PropertyBinding(Model, nameof(Column), this, nameof(Column)),
                      new PropertyBinding(Model, nameof(Row), this, nameof(Row)),
                      new PropertyBinding(Model, nameof(ColumnSpan), this, nameof(ColumnSpan)),
                      new PropertyBinding(Model, nameof(RowSpan), this, nameof(RowSpan)),
                      new PropertyBinding(Model, nameof(ShowTrend), this, nameof(ShowTrend))
                    };

        _resultTypeChangedReactor = new PropertyChangedReactor<ResultViewType>(Model, nameof(ViewItemSetting.ResultType), OnResultTypeChanged);
      }
      else
      {
        // With no setting, the previous bindings and reactor are dropped, so later changes on an
        // old setting no longer reach this item.
        _bindings = null;
        _resultTypeChangedReactor = null;
      }

      UpdateContent(content != null && content.ContextCommandsEnabled);
    }

    public ResultViewViewModel View
    {
      get => _view;
      private set
      {
        if (value == _view) return;
        _view = value;
        OnPropertyChanged(nameof(View));
      }
    }

    internal int ID { get; private set; }

    private ModelCheckResultViewModel _modelCheckResult;
    public ModelCheckResultViewModel ModelCheckResult
    {
      get => _modelCheckResult;
      set
      {
        if (value == _modelCheckResult) return;
        _modelCheckResult = value;
        if (_modelCheckResult != null)
          _modelCheckResult.Model.Source += ID.ToString();
        OnPropertyChanged(nameof(ModelCheckResult));
      }
    }
    public ModelCheckResultViewModel EditorModelCheckResult { get; set; }

    private LazyLocalizationString _info;
    public LazyLocalizationString Info
    {
      get => _info;
      set
      {
        if (value == _info)
          return;
        _info = value;
        OnPropertyChanged(nameof(Info));
      }
    }

    private int _column;
    public int Column
    {
      get => _column;
      set
      {
        if (value == _column) return;
        _column = value;
        OnPropertyChanged(nameof(Column));
      }
    }

    private int _row;
    public int Row
    {
      get => _row;
      set
      {
        if (value == _row) return;
        _row = value;
        OnPropertyChanged(nameof(Row));
      }
    }

    public int ColumnSpan
    {
      get => _columnSpan;
      set
      {
        if (value == _columnSpan) return;
        _columnSpan = value;
        OnPropertyChanged(nameof(ColumnSpan));
      }
    }

    public int RowSpan
    {
      get => _rowSpan;
      set
      {
        if (value == _rowSpan) return;
        _rowSpan = value;
        OnPropertyChanged(nameof(RowSpan));
      }
    }

    /// <summary>
    /// Bounds are in grid cells, not pixels: Column 2, Row 1, spans 1 and 1 give the rectangle x=2,
    /// y=1, 1 wide and 1 high.
    /// </summary>
    public Rect GetBounds()
    {
      return new Rect(Column, Row, ColumnSpan, RowSpan);
    }

    public Int32Rect GetIntBounds()
    {
      return new Int32Rect(Column, Row, ColumnSpan, RowSpan);
    }

    private bool _showTrend;
    public bool ShowTrend
    {
      get => _showTrend;
      set
      {
        if (value == _showTrend)
          return;
        _showTrend = value;
        OnPropertyChanged(nameof(ShowTrend));

        // Only double content has a trend display, so the flag is pushed into it here; other
        // content types ignore it.
        if (Content is ResultViewItemDoubleViewModel doubleContent)
          doubleContent.ShowTrend = ShowTrend;
      }
    }

    private ViewModelBase _content;
    public ViewModelBase Content
    {
      get => _content;
      set
      {
        if (value == _content) return;
        var oldContent = _content;
        _content = value;
        OnPropertyChanged(nameof(Content));

        // Result content receives a back-reference to its item before the view is told about the
        // change.
        if (_content is ResultViewItemResultViewModelBase resultViewItem)
          resultViewItem.Item = this;

        IsEmpty = _content is ResultViewItemEmptyCellViewModel;

        // View is dereferenced without a null check, which is why both constructors assign View
        // before any content is set.
        View.OnResultViewItemContentChanged(this, oldContent, _content);

        UpdateCommands();
      }
    }

    private void UpdateContent(bool contextCommandsEnabled)
    {
      ContentUpdater.UpdateContent(this, contextCommandsEnabled);
    }

    /// <summary>
    /// Missing results are recognised only by this exact message key on the model check result.
    /// </summary>
    public bool HasMissingResults => ModelCheckResult != null && ModelCheckResult.Model.Message == "Product_View_OutputInvalid";

    private bool _isSelected;
    public bool IsSelected 
    { 
      get => _isSelected;
      internal set
      {
        if (value == _isSelected) return;
        _isSelected = value;
        OnPropertyChanged(nameof(IsSelected));
      }
    }

    private bool _showsSelection;
    public bool ShowsSelection 
    { 
      get => _showsSelection;
      set
      {
        if (value == _showsSelection) return;
        _showsSelection = value;
        OnPropertyChanged(nameof(ShowsSelection));
      }
    }

    private bool _hidesHotMarker;
    public bool HidesHotMarker
    {
      get => _hidesHotMarker;
      set
      {
        if (value == _hidesHotMarker) return;
        _hidesHotMarker = value;
        OnPropertyChanged(nameof(HidesHotMarker));
      }
    }

    private bool _isEmpty;
    public bool IsEmpty
    {
      get => _isEmpty;
      set
      {
        if (value == _isEmpty) return;
        _isEmpty = value;
        OnPropertyChanged(nameof(IsEmpty));
      }
    }

    private bool _isHitTestVisible = true;
    public bool IsHitTestVisible
    {
      get => _isHitTestVisible;
      set
      {
        if (value == _isHitTestVisible) return;
        _isHitTestVisible = value;
        OnPropertyChanged(nameof(IsHitTestVisible));
      }
    }

    private ResultViewItemDndState _dndState;
    public ResultViewItemDndState DndState
    {
      get => _dndState;
      set
      {
        if (value == _dndState) return;
        _dndState = value;
        OnPropertyChanged(nameof(DndState));
      }
    }

    public void Select()
    {
      // The centre of the cell's bounds is used as both corners of the range. For example, Column
      // 2, Row 1 with a 2×1 span gives the rectangle (2,1,2,1), whose centre is (3, 1.5).
      var p = GetBounds().CreateCalrefenRect().Center().CreateWinPoint();
      View.SelectRange(p, p);
    }

    /// <summary>
    /// Without a setting, the four values are written to this item directly. With a setting, the
    /// move goes through the setting, and the bindings then carry the new values back.
    /// </summary>
    public void Move(int row, int column, int rowSpan, int columnSpan)
    {
      if (Model == null)
      {
        Row = row;
        Column = column;
        RowSpan = rowSpan;
        ColumnSpan = columnSpan;
      }
      else
      {
        Model.Move(row, column, rowSpan, columnSpan);
        // SizeX is written twice and ends at its old value. Above 5 it goes down, then up (6 → 5 →
        // 6); otherwise it goes up, then down (3 → 4 → 3).
        if (View.Model.SizeX > 5)
        {
          View.Model.SizeX--;
          View.Model.SizeX++;
        }
        else
        {
          View.Model.SizeX++;
          View.Model.SizeX--;
        }
      }
    }
    
    private ICommand _clickCommand;
    public ICommand ClickCommand
    {
      get => _clickCommand;
      set
      {
        if (value == _clickCommand) return;
        _clickCommand = value;
        OnPropertyChanged(nameof(ClickCommand));
      }
    }

    private ICommand _doubleClickCommand;
    public ICommand DoubleClickCommand
    {
      get => _doubleClickCommand;
      set
      {
        if (value == _doubleClickCommand) return;
        _doubleClickCommand = value;
        OnPropertyChanged(nameof(DoubleClickCommand));
      }
    }

    private PropertyBinding[] _bindings;
    private PropertyChangedReactor<ResultViewType> _resultTypeChangedReactor;
    /// <summary>
    /// Public static field shared by every item; replacing it changes how content is chosen for all
    /// items built afterwards.
    /// </summary>
    public static ResultViewItemContentUpdater ContentUpdater = new ResultViewItemContentUpdater();

    /// <summary>
    /// Rebuilds content for the new result type and keeps the current content's
    /// ContextCommandsEnabled setting.
    /// </summary>
    private void OnResultTypeChanged(PropertyChangedReactor<ResultViewType> reactor, ResultViewType oldValue, ResultViewType newValue)
    {
      UpdateContent(Content is ResultViewItemResultViewModelBase content && content.ContextCommandsEnabled);
    }
  }
}
