/*
 * Builds a statistics table and keeps it filled with data. Changing an option reads the settings
 * and rebuilds the grid: optional header cells plus one result cell per result in the result
 * graph. Rows group results by category text and columns group them by result name. Live and
 * historical fetches store a StatisticsTableViewItemData in _data. Each display update then copies
 * its per-result statistics into the matching cell by result ID and clears the cells that got no
 * data. Data has no visible effect until OnOptionChanged has built the cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Collections;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultViewItemStatisticsTableViewModel : ResultViewItemDataSourcedResultViewModelBase
{
	private List<ResultViewItemStatisticsTableCellViewModelBase> _cells;
	private int _rows;
	private int _columns;
	private bool _showAverage;
	private bool _showLatest;
	private bool _showNone;
	/// <summary>
	/// These defaults apply until the first option change copies the real settings.
	/// </summary>
	private bool _showMinMax = true;
	private bool _showNominal = true;
	private bool _showColumnHeaders = true;
	private bool _showRowHeaders = true;
	private StatisticsTableViewItemData _data;
	/// <summary>
	/// Maps each result ID to its cell. It stays null until OnOptionChanged runs with a result
	/// graph, and until then UpdateValue does nothing.
	/// </summary>
	private Dictionary<Guid, ResultViewItemStatisticsTableResultCellViewModel> _resultCells;

	public ResultViewItemStatisticsTableViewModel(ResultViewItemViewModel item) : base(item)
	{
		RequiredLiveSelection = new[] { ResultViewsEventType.SelectedDoubleResultsChanged };
		RequiredHistoricalSelection = new[] { ResultViewsEventType.SelectedDoubleResultsChanged, ResultViewsEventType.CurrentMeasurementPointChanged };
		// Inside the process only the first theme entry of the settings type is used; otherwise
		// all entries are used.
		Theme = ThemeManager2.CreateIndividualTheme(
			"ResultViewItemStatisticsTableViewModel",
			ViewItemSettingReflector
				.GetThemeEntries(typeof(StatisticsTableViewItemSettings))
				.Take(CALREFEN.Toolkit.UserInterface.IsInProcess ? 1 : int.MaxValue)
		);
	}

	public List<ResultViewItemStatisticsTableCellViewModelBase> Cells
	{
		get => _cells;
		set
		{
			if (value == _cells) return;
			_cells = value;
			OnPropertyChanged();
		}
	}

	public int Rows
	{
		get => _rows;
		set
		{
			if (value == _rows) return;
			_rows = value;
			OnPropertyChanged();
		}
	}

	public int Columns
	{
		get => _columns;
		set
		{
			if (value == _columns) return;
			_columns = value;
			OnPropertyChanged();
		}
	}

	public bool ShowAverage
	{
		get => _showAverage;
		set
		{
			if (value == _showAverage) return;
			_showAverage = value;
			OnPropertyChanged();
		}
	}

	public bool ShowLatest
	{
		get => _showLatest;
		set
		{
			if (value == _showLatest) return;
			_showLatest = value;
			OnPropertyChanged();
		}
	}

	public bool ShowNone
	{
		get => _showNone;
		set
		{
			if (value == _showNone) return;
			_showNone = value;
			OnPropertyChanged();
		}
	}

	public bool ShowMinMax
	{
		get => _showMinMax;
		set
		{
			if (value == _showMinMax) return;
			_showMinMax = value;
			OnPropertyChanged();
		}
	}

	public bool ShowNominal
	{
		get => _showNominal;
		set
		{
			if (value == _showNominal) return;
			_showNominal = value;
			OnPropertyChanged();
		}
	}

	public bool ShowColumnHeaders
	{
		get => _showColumnHeaders;
		set
		{
			if (value == _showColumnHeaders) return;
			_showColumnHeaders = value;
			OnPropertyChanged();
		}
	}

	public bool ShowRowHeaders
	{
		get => _showRowHeaders;
		set
		{
			if (value == _showRowHeaders) return;
			_showRowHeaders = value;
			OnPropertyChanged();
		}
	}

	public override CALREFEN.Toolkit.Product.Theming.Theme3Base Theme { get; }

	public override object Result => _data;

	protected override bool SetValue(object value)
	{
		return true;
	}

	/// <summary>
	/// Dropping the data and redisplaying sets every cell's Statistics to null, which clears its
	/// texts.
	/// </summary>
	protected override void DoClear()
	{
		_data = null;
		DoUpdateDisplay();
	}

	protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		// The casts throw InvalidCastException if the settings or the data source are of another
		// type.
		var modelSettings = (StatisticsTableViewItemSettings)model.Settings;
		var resultIds = EffectiveResultDescriptions.Select(x => x.ResultID).ToList();
		var clustering = modelSettings.Clustering;
		var clusterNumber = modelSettings.ClusterNumber;
		var ds = (IStatisticsTableViewItemLiveDataSource)dataSource;
		_data = ds.GetNewestStatisticsTableViewItemData(InstanceId, resultIds, clustering, clusterNumber);
	}

	protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		var modelSettings = (StatisticsTableViewItemSettings)model.Settings;
		var results = EffectiveResultDescriptions.Select(x => x.ResultID).ToList();
		// With no current point, GetValueOrDefault gives a default point, and a missing Index
		// falls back to 1 below.
		var point = selection.CurrentMeasurementPoint.GetValueOrDefault();
		var clustering = modelSettings.Clustering;
		var clusterNumber = modelSettings.ClusterNumber;
		var ds = (IStatisticsTableViewItemDataSource)dataSource;
		RequestHistoricalDataCancellable(ref _data, () => ds.GetStatisticsTableViewItemData(requestId, results, clustering, clusterNumber, point.RunId, point.UnitId, point.UnitCreateTime, point.Index ?? 1));
	}

	protected override void DoUpdateDisplay()
	{
		UpdateValue(_data);
	}

	/// <summary>
	/// Works on a copy of the cell keys and removes each ID that gets data; the rest are cleared.
	/// For example, with cells A, B and C and data for A and C, B gets null. IDs in the data that
	/// have no cell are ignored. ResultIds and Statistics are read at the same index, so they must
	/// line up.
	/// </summary>
	private void UpdateValue(StatisticsTableViewItemData result)
	{
		if (_resultCells == null) return;

		HashSet<Guid> resultKeys = new(_resultCells.Keys);

		if (result != null)
		{
			for (int i = 0; i < result.ResultIds.Count; i++)
			{
				var resultID = result.ResultIds[i];
				if (_resultCells.TryGetValue(resultID, out var cell))
				{
					cell.Statistics = result.Statistics[i];
					resultKeys.Remove(resultID);
				}
			}
		}

		// This also runs when result is null, so every cell is cleared.
		foreach (var resultID in resultKeys) _resultCells[resultID].Statistics = null;
	}

	protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
	{
		var resultGraph = ResultGraph;
		// Without a result graph, nothing is rebuilt and the base handler is not called.
		if (resultGraph == null) return;

		var modelSettings = (StatisticsTableViewItemSettings)settings;
		// At most one of these three flags is true, depending on MainValueKind.
		ShowAverage = modelSettings.MainValueKind == StatisticsTableMainValueKind.Average;
		ShowLatest = modelSettings.MainValueKind == StatisticsTableMainValueKind.Latest;
		ShowNone = modelSettings.MainValueKind == StatisticsTableMainValueKind.None;
		ShowMinMax = modelSettings.ShowMinMax;
		ShowNominal = modelSettings.ShowNominal;
		ShowColumnHeaders = modelSettings.ShowColumnHeaders;
		ShowRowHeaders = modelSettings.ShowRowHeaders;
		var decimals = modelSettings.Decimals;


		Theme.LoadLocalValuesFromSerializedDictionary(modelSettings.ThemeOverrides, true);

		// Results missing from the graph are dropped. Sorting by Index fixes the order of the rows
		// and columns below.
		var nodes = EffectiveResultDescriptions.Select(x => resultGraph[x.ResultID]).Where(x => x != null).OrderBy(x => x.Index).ToList();
		List<ResultViewItemStatisticsTableCellViewModelBase> cells = new();
		// The corner cell fills the top-left slot only when both a header row and a header column
		// exist.
		if (ShowColumnHeaders && ShowRowHeaders)
			cells.Add(new ResultViewItemStatisticsTableCornerHeaderCellViewModel(this));

		// New cells replace the old ones on every option change, so they hold no statistics until
		// the next UpdateValue. A duplicate result ID makes ToDictionary throw.
		_resultCells = nodes.ToDictionary(x => x.Result.ResultID, x =>
			new ResultViewItemStatisticsTableResultCellViewModel(this, x, decimals));

		// Each row holds one category, and rows are ordered by the lowest node Index in each
		// group. Numbering starts at 1 because slot 0 is left for the column headers. For example,
		// categories X, Y, X give X row 1 and Y row 2.
		var rows = nodes.ToLookup(x => x.GetLocalizablePelbeVelCategory().LocalizationString).OrderBy(x => x.First().Index).ToList();
		for (int r = 0; r < rows.Count; r++)
		{
			var row = rows[r];

			if (ShowRowHeaders)
				cells.Add(new ResultViewItemStatisticsTableRowHeaderCellViewModel(this) { Row = r + 1, Header = new LazyLocalizationString(row.Key) });

			foreach (var result in row)
				_resultCells[result.Result.ResultID].Row = r + 1;
		}

		// ToLookup keeps keys in order of first appearance in the Index-sorted list, so column
		// order follows the first result of each name. Two results with the same category and name
		// get the same row and column.
		var columns = nodes.ToLookup(x => x.Result.GetResultName()).ToList();
		for (int c = 0; c < columns.Count; c++)
		{
			var column = columns[c];

			if (ShowColumnHeaders)
				cells.Add(new ResultViewItemStatisticsTableColumnHeaderCellViewModel(this) { Column = c + 1, Header = new LazyLocalizationString(column.Key) });
			
			foreach (var result in column)
				_resultCells[result.Result.ResultID].Column = c + 1;
		}

		cells.AddRange(_resultCells.Values);

		// These counts cover data rows and columns only, not the header row or column.
		Columns = columns.Count;
		Rows = rows.Count;

		Cells = cells;

		// The base handler runs only after Cells, Rows and Columns have been replaced.
		base.OnOptionChanged(settings, onChange, propertyName);
	}

	/// <summary>
	/// Hides style options that would have no visible effect with the current settings; options not
	/// named here keep their visibility.
	/// </summary>
	protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
	{
		var setting = (StatisticsTableViewItemSettings)settings;
		switch (option.Name)
		{
			case "Decimals":
				// Decimals matters only if some number is shown: min/max, the nominal value or a
				// main value.
				option.IsVisible = setting.ShowMinMax || setting.ShowNominal || setting.MainValueKind != StatisticsTableMainValueKind.None;
				break;
			case "StatisticsTable.HeaderFontSize":
			case "StatisticsTable.HeaderColor":
			case "StatisticsTable.HeaderBackgroundColor":
				option.IsVisible = setting.ShowRowHeaders || setting.ShowColumnHeaders;
				break;
			case "StatisticsTable.NominalColor":
				option.IsVisible = setting.ShowNominal || setting.MainValueKind != StatisticsTableMainValueKind.None;
				break;
			case "StatisticsTable.UnknownColor":
			case "StatisticsTable.InvalidColor":
			case "StatisticsTable.WarningColor":
			case "StatisticsTable.ErrorColor":
				option.IsVisible = setting.ShowMinMax || setting.MainValueKind != StatisticsTableMainValueKind.None;
				break;
		}
	}
}
