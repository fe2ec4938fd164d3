/*
 * Provides the cell view models for a statistics table grid. A base type holds the owning table
 * and a 1-based row and column that the table assigns after construction. Header cells add
 * localized text, and column headers also add a color. Result cells turn a ClusterData into
 * formatted texts and tolerance levels: setting Statistics rebuilds both, while setting Decimals
 * only reformats the texts. Every setter returns early on an equal value, so no notification or
 * rebuild runs.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

/// <summary>
/// Holds the grid position shared by every cell kind; Row and Column start at 0 until the table
/// sets them.
/// </summary>
public abstract class ResultViewItemStatisticsTableCellViewModelBase : ViewModelBase
{
	private int _row;
	private int _column;

	public ResultViewItemStatisticsTableViewModel Parent { get; private set; }

	public int Row
	{
		get => _row;
		set
		{
			if (value == _row)
				return;
			_row = value;
			OnPropertyChanged();
		}
	}

	public int Column
	{
		get => _column;
		set
		{
			if (value == _column)
				return;
			_column = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The parent is fixed at construction; its setter is private and only called here.
	/// </summary>
	protected ResultViewItemStatisticsTableCellViewModelBase(ResultViewItemStatisticsTableViewModel parent)
	{
		Parent = parent;
	}
}

/// <summary>
/// Adds a header text shared by the row, column and corner header cells.
/// </summary>
public abstract class ResultViewItemStatisticsTableHeaderCellViewModelBase : ResultViewItemStatisticsTableCellViewModelBase
{
	private LazyLocalizationString _header;

	public LazyLocalizationString Header
	{
		get => _header;
		set
		{
			if (value == _header)
				return;
			_header = value;
			OnPropertyChanged();
		}
	}

	protected ResultViewItemStatisticsTableHeaderCellViewModelBase(ResultViewItemStatisticsTableViewModel parent) : base(parent)
	{
	}
}

public class ResultViewItemStatisticsTableRowHeaderCellViewModel : ResultViewItemStatisticsTableHeaderCellViewModelBase
{
	public ResultViewItemStatisticsTableRowHeaderCellViewModel(ResultViewItemStatisticsTableViewModel parent) : base(parent)
	{
	}
}

/// <summary>
/// A column header also carries a color for its source result.
/// </summary>
public class ResultViewItemStatisticsTableColumnHeaderCellViewModel : ResultViewItemStatisticsTableHeaderCellViewModelBase
{
	private System.Windows.Media.Color _sourceResultColor;

	public System.Windows.Media.Color SourceResultColor
	{
		get => _sourceResultColor;
		set
		{
			if (value == _sourceResultColor)
				return;
			_sourceResultColor = value;
			OnPropertyChanged();
		}
	}

	public ResultViewItemStatisticsTableColumnHeaderCellViewModel(ResultViewItemStatisticsTableViewModel parent) : base(parent)
	{
	}
}

public class ResultViewItemStatisticsTableCornerHeaderCellViewModel : ResultViewItemStatisticsTableHeaderCellViewModelBase
{
	public ResultViewItemStatisticsTableCornerHeaderCellViewModel(ResultViewItemStatisticsTableViewModel parent) : base(parent)
	{
	}
}

public class ResultViewItemStatisticsTableResultCellViewModel : ResultViewItemStatisticsTableCellViewModelBase
{
	/// <summary>
	/// All four levels start at MaxValue and stay there until Statistics is first assigned, because
	/// the constructor only calls UpdateTexts.
	/// </summary>
	private CALREFEN.Common.Constants.ToleranceLevel _latestValueToleranceLevel = ToleranceLevel.MaxValue;
	private CALREFEN.Common.Constants.ToleranceLevel _maxToleranceLevel = ToleranceLevel.MaxValue;
	private CALREFEN.Common.Constants.ToleranceLevel _minToleranceLevel = ToleranceLevel.MaxValue;
	private CALREFEN.Common.Constants.ToleranceLevel _averageToleranceLevel = ToleranceLevel.MaxValue;
	private int _decimals;
	private ClusterData _statistics;
	private LocalizableText _latestValue;
	private LocalizableText _max;
	private LocalizableText _min;
	private LocalizableText _average;
	private LocalizableText _nominalValue;

	public ResultDescription ResultDescription { get; }
	public NumericalEvaluationDescription EvaluationDescription { get; }

	/// <summary>
	/// Changing the precision reformats the texts only; the tolerance levels depend on the raw
	/// values and are left as they are.
	/// </summary>
	public int Decimals
	{
		get => _decimals;
		set
		{
			if (value == _decimals)
				return;
			_decimals = value;
			OnPropertyChanged();
			UpdateTexts();
		}
	}

	/// <summary>
	/// Assigning a new value rebuilds the texts and then the tolerance levels; assigning null
	/// clears the texts and resets the levels to the default.
	/// </summary>
	public ClusterData Statistics
	{
		get => _statistics;
		set
		{
			if (value == _statistics)
				return;
			_statistics = value;
			OnPropertyChanged();
			UpdateTexts();
			UpdateToleranceLevels();
		}
	}

	public LocalizableText LatestValue
	{
		get => _latestValue;
		set
		{
			if (value == _latestValue)
				return;
			_latestValue = value;
			OnPropertyChanged();
		}
	}

	public ToleranceLevel LatestValueToleranceLevel
	{
		get => _latestValueToleranceLevel;
		set
		{
			if (value == _latestValueToleranceLevel)
				return;
			_latestValueToleranceLevel = value;
			OnPropertyChanged();
		}
	}

	public LocalizableText Max
	{
		get => _max;
		set
		{
			if (value == _max)
				return;
			_max = value;
			OnPropertyChanged();
		}
	}

	public ToleranceLevel MaxToleranceLevel
	{
		get => _maxToleranceLevel;
		set
		{
			if (value == _maxToleranceLevel)
				return;
			_maxToleranceLevel = value;
			OnPropertyChanged();
		}
	}

	public LocalizableText Min
	{
		get => _min;
		set
		{
			if (value == _min)
				return;
			_min = value;
			OnPropertyChanged();
		}
	}

	public ToleranceLevel MinToleranceLevel
	{
		get => _minToleranceLevel;
		set
		{
			if (value == _minToleranceLevel)
				return;
			_minToleranceLevel = value;
			OnPropertyChanged();
		}
	}

	public LocalizableText Average
	{
		get => _average;
		set
		{
			if (value == _average)
				return;
			_average = value;
			OnPropertyChanged();
		}
	}

	public ToleranceLevel AverageToleranceLevel
	{
		get => _averageToleranceLevel;
		set
		{
			if (value == _averageToleranceLevel)
				return;
			_averageToleranceLevel = value;
			OnPropertyChanged();
		}
	}

	public LocalizableText NominalValue
	{
		get => _nominalValue;
		set
		{
			if (value == _nominalValue)
				return;
			_nominalValue = value;
			OnPropertyChanged();
		}
	}

	public ResultViewItemStatisticsTableResultCellViewModel(ResultViewItemStatisticsTableViewModel parent, ResultGraphNode node, int decimals) : base(parent)
	{
		ResultDescription = node.Result;
		// The as-cast leaves this null when the node's description is not numerical, so the
		// nominal text can then only come from Statistics.
		EvaluationDescription = node.EvaluationDescription as NumericalEvaluationDescription;
		// The field is written directly, so there is no notification, and UpdateTexts runs once on
		// the next line.
		_decimals = decimals;
		UpdateTexts();
	}

	/// <summary>
	/// The interpolated string with escaped braces builds a format such as "{0:n2}" when Decimals
	/// is 2, so 1234.5 is shown with two decimals and group separators, for example "1,234.50" in
	/// an English culture.
	/// </summary>
	private void UpdateTexts()
	{
		if (Statistics != null)
		{
			// A NaN value gives a null text and shows nothing, unless ShowComputedNaNValues asks
			// for NaN to be displayed.
			LatestValue = !double.IsNaN(Statistics.Last) || CALREFEN.Toolkit.UserInterface.ShowComputedNaNValues ? new LocalizableText(false, $"{{0:n{Decimals}}}", Statistics.Last) : null;
			Max = !double.IsNaN(Statistics.Maximum) || CALREFEN.Toolkit.UserInterface.ShowComputedNaNValues ? new LocalizableText(false, $"{{0:n{Decimals}}}", Statistics.Maximum) : null;
			Min = !double.IsNaN(Statistics.Minimum) || CALREFEN.Toolkit.UserInterface.ShowComputedNaNValues ? new LocalizableText(false, $"{{0:n{Decimals}}}", Statistics.Minimum) : null;
			Average = !double.IsNaN(Statistics.Average) || CALREFEN.Toolkit.UserInterface.ShowComputedNaNValues ? new LocalizableText(false, $"{{0:n{Decimals}}}", Statistics.Average) : null;
		}
		else
		{
			LatestValue = null;
			Max = null;
			Min = null;
			Average = null;
		}

		// The nominal value prefers the evaluation data that comes with the statistics and falls
		// back to the node's description. It can therefore show before any statistics arrive.
		var evaluationDescription = Statistics?.EvaluationData ?? EvaluationDescription;
		// The property pattern also rejects null, so a missing description or a NaN nominal gives
		// a null text.
		NominalValue = evaluationDescription is { NominalValue: var nominalValue } && !double.IsNaN(nominalValue) ? new LocalizableText(false, $"{{0:n{Decimals}}}", nominalValue) : null;
	}

	/// <summary>
	/// Each shown value gets a level from the evaluation data. The default level is OK inside the
	/// process and MaxValue otherwise, and it is passed to every Evaluate call.
	/// </summary>
	private void UpdateToleranceLevels()
	{
		var evaluation = Statistics?.EvaluationData;
		var defaultToleranceLevel = CALREFEN.Toolkit.UserInterface.IsInProcess ? ToleranceLevel.OK : ToleranceLevel.MaxValue;
		if (evaluation == null)
		{
			LatestValueToleranceLevel = defaultToleranceLevel;
			MaxToleranceLevel = defaultToleranceLevel;
			MinToleranceLevel = defaultToleranceLevel;
			AverageToleranceLevel = defaultToleranceLevel;
			return;
		}

		// Statistics is non-null here, because evaluation was read through it.
		LatestValueToleranceLevel = evaluation.Evaluate(Statistics.Last, defaultToleranceLevel);
		MaxToleranceLevel = evaluation.Evaluate(Statistics.Maximum, defaultToleranceLevel);
		MinToleranceLevel = evaluation.Evaluate(Statistics.Minimum, defaultToleranceLevel);
		AverageToleranceLevel = evaluation.Evaluate(Statistics.Average, defaultToleranceLevel);
	}
}
