/*
 * Lays out an aggregate of numerical results as a table: one row per effective result description
 * and one column per enabled value or nominal-delta option. `OnOptionChanged` copies the column
 * flags and the decimals from the settings, loads the theme overrides into the table theme, and
 * rebuilds the cells through `UpdateTable`. The `TableResult` setter and `SetValue` also feed
 * `UpdateTable`. Cell lists are reused when the row and column counts still match and are
 * recreated otherwise. They are then assigned back to the `TableCells` objects, which derive the
 * grid size from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.WPF.Controllers.MenuCommands;
using CALREFEN.UI.WPF.Theming;
using TableViewItemSettings = CALREFEN.Toolkit.Product.TableViewItemSettings;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewItemTableViewModel : ResultViewItemResultViewModelBase
    {
        /// <summary>
        /// Header texts are localized by resource key and shared by all instances.
        /// </summary>
        static readonly LocalizableText ValueColumnHeader = new("ValueColumnHeader");
        static readonly LocalizableText RawValueColumnHeader = new("RawValueColumnHeader");
        static readonly LocalizableText NominalDeltaColumnHeader = new("NominalDeltaColumnHeader");
        static readonly LocalizableText SnapshotValueColumnHeader = new("ValueSnapshotColumnHeader");
        static readonly LocalizableText SnapshotNominalDeltaColumnHeader = new("NominalDeltaSnapshotColumnHeader");
        /// <summary>
        /// Maps a tolerance level to the theme entry key for a cell background. Every level
        /// reaching `UpdateTable` needs an entry here, because indexing a missing key throws
        /// `KeyNotFoundException`.
        /// </summary>
        readonly Dictionary<ToleranceLevel, string> CellBackgroundColors =
            new Dictionary<ToleranceLevel, string>
            {
                { ToleranceLevel.Error, "ValueErrorBackgroundColor" },
                { ToleranceLevel.Warning, "ValueWarningBackgroundColor" },
                { ToleranceLevel.Normal, "ValueNormalBackgroundColor" },
                { ToleranceLevel.Invalid, "ValueInvalidBackgroundColor" },
                { ToleranceLevel.Unknown, "ValueUnknownBackgroundColor" }
            };
        TableAggregateResult _tableResult;
        int _decimals;

        public override object Result => TableResult;

        /// <summary>
        /// Assigning a different result rebuilds the table and resets `WaitForClearStartTime`;
        /// assigning the same reference does nothing.
        /// </summary>
        public TableAggregateResult TableResult
        {
            get => _tableResult;
            set
            {
                if (value == _tableResult)
                    return;
                _tableResult = value;
                UpdateTable(_tableResult);
                WaitForClearStartTime = null;
            }
        }
        /// <summary>
        /// Accepts null or a `TableAggregateResult`; any other type returns false and changes
        /// nothing. Unlike the setter, this does not reset `WaitForClearStartTime`.
        /// </summary>
        protected override bool SetValue(object value)
        {
            TableAggregateResult result = value as TableAggregateResult;
            if (value != null && result == null)
                return false;

            _tableResult = result;
            UpdateTable(result);
            return true;
        }

        TableViewModel _table;
        public TableViewModel Table
        {
            get => _table;
            set
            {
                if (value == _table)
                    return;
                _table = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Nothing is done before a model is attached. Rows equal the number of effective result
        /// descriptions, and columns count the enabled value and nominal-delta columns. For
        /// example, 3 results with both columns enabled give 2 column headers, 3 row headers and 6
        /// content cells.
        /// </summary>
        void UpdateTable(TableAggregateResult result)
        {
            if (Model == null)
                return;

            Table.Model = result;

            List<ResultDescription> resultInfos = EffectiveResultDescriptions;
            int rows = resultInfos.Count;
            int columns = (ShowValueColumn ? 1 : 0) + (ShowNominalDeltaColumn ? 1 : 0);

            List<TableCellViewModel> columnHeaderItems = Table.ColumnHeader.Items;
            List<TableCellViewModel> rowHeaderItems = Table.RowHeader.Items;
            List<TableCellViewModel> contentItems = Table.Content.Items;

            // All three lists are recreated together when the header list is missing or either
            // header count no longer matches. On the first call `Items` is null, so the lists are
            // always built then. Content cells are stored row by row, at index `row * columns +
            // column`.
            if (columnHeaderItems == null || 
                columnHeaderItems.Count != columns ||
                rowHeaderItems.Count != rows)
            {
                columnHeaderItems = new List<TableCellViewModel>(columns);
                for (int column = 0; column < columns; column++)
                    columnHeaderItems.Add(new TableCellViewModel { Column = column, Style = TableCellStyle.Header });

                rowHeaderItems = new List<TableCellViewModel>(rows);
                for (int row = 0; row < rows; row++)
                    rowHeaderItems.Add(new TableCellViewModel { Row = row, Style = TableCellStyle.Header });

                contentItems = new List<TableCellViewModel>(rows * columns);
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        contentItems.Add(new TableCellViewModel { Row = row, Column = column });
                    }
                }
            }

            // Header styling is reapplied on every call, including to reused cells.
            foreach (TableCellViewModel cell in columnHeaderItems)
            {
                cell.ColorThemeEntryKey = "CaptionColor";
                cell.BackgroundColorThemeEntryKey = "CaptionBackgroundColor";
            }

            // The header slots are filled in the order value, raw value, nominal delta.
            // `OnOptionChanged` always sets `ShowRawValueColumn` to false, so only the value and
            // nominal-delta headers are filled, which matches the column count.
            int c = 0;
            if (ShowValueColumn)
                columnHeaderItems[c++].Value = ValueColumnHeader;
            if (ShowRawValueColumn)
                columnHeaderItems[c++].Value = RawValueColumnHeader;
            if (ShowNominalDeltaColumn)
                columnHeaderItems[c++].Value = NominalDeltaColumnHeader;

            // Each row header shows the result name taken from its description.
            for (int row = 0; row < resultInfos.Count; row++)
            {
                rowHeaderItems[row].ColorThemeEntryKey = "CaptionColor";
                rowHeaderItems[row].BackgroundColorThemeEntryKey = "CaptionBackgroundColor";
                rowHeaderItems[row].Value = new LazyLocalizationString(resultInfos[row].GetResultName());
            }

            // Each row takes the first result in the aggregate whose id matches the row's
            // description. If the aggregate is null or has no match, every cell in the row gets
            // the Unknown background and a null value.
            for (int row = 0; row < resultInfos.Count; row++)
            {
                int column = 0;
                IResult resultItem = result?.Results.FirstOrDefault(x => x.Info.ResultID == resultInfos[row].ResultID);
                if (resultItem == null)
                {
                    for (; column < columns; column++)
                    {
                        TableCellViewModel cell = contentItems[row * columns + column];
                        cell.BackgroundColorThemeEntryKey = CellBackgroundColors[ToleranceLevel.Unknown];
                        cell.Value = null;
                    }
                    continue;
                }

                // Null when the evaluation data are not numerical; the nominal delta then stays
                // empty.
                NumericalEvaluationDescription evaluationDescription = resultItem.EvaluationData as NumericalEvaluationDescription;

                // A double is formatted with `Decimals` digits. With `Decimals` 2 the format is
                // "{0:F2}", so 3.14159 shows as 3.14. Non-double values are passed through
                // unchanged.
                if (ShowValueColumn)
                {
                    TableCellViewModel cell = contentItems[row * columns + column++];
                    cell.BackgroundColorThemeEntryKey = CellBackgroundColors[resultItem.Error];
                    cell.IsInvalid = resultItem.Error == ToleranceLevel.Invalid;
                    cell.ColorThemeEntryKey = "ValueColor";
                    cell.Value = resultItem.Value is double value
                        ? new LocalizableText(false, $"{{0:F{Decimals}}}", value)
                        : resultItem.Value;
                }

                // The column index continues from the value column, so with the value column
                // hidden the delta lands in column 0. For example, a value of 10.257 with a
                // nominal of 10 and `Decimals` 2 shows 0.26.
                if (ShowNominalDeltaColumn)
                {
                    TableCellViewModel cell = contentItems[row * columns + column++];
                    cell.BackgroundColorThemeEntryKey = CellBackgroundColors[resultItem.Error];
                    cell.IsInvalid = resultItem.Error == ToleranceLevel.Invalid;
                    cell.ColorThemeEntryKey = "NominalDeltaColor";
                    cell.Value = (resultItem.Value is double && evaluationDescription != null)
                        ? new LocalizableText(false, $"{{0:F{Decimals}}}", (double)resultItem.Value - evaluationDescription.NominalValue)
                        : null;
                }
            }
            // `TableCells` recomputes `Rows` and `Columns` only when it receives a different list
            // instance. Reused lists keep their cell positions, so their extents stay valid.
            Table.ColumnHeader.Items = columnHeaderItems;
            Table.RowHeader.Items = rowHeaderItems;
            Table.Content.Items = contentItems;
        }
        /// <summary>
        /// Changing this does not rebuild the table by itself; `OnOptionChanged` calls
        /// `UpdateTable` after setting it.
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
            }
        }
        /// <summary>
        /// `UpdateTable` reads the column flags, so they must be set before it runs.
        /// </summary>
        public bool ShowValueColumn
        {
            get => _showValueColumn;
            set
            {
                if (value == _showValueColumn)
                    return;
                _showValueColumn = value;
                OnPropertyChanged();
            }
        }
        public bool ShowRawValueColumn
        {
            get => _showRawValueColumn;
            set
            {
                if (value == _showRawValueColumn)
                    return;
                _showRawValueColumn = value;
                OnPropertyChanged();
            }
        }
        public bool ShowNominalDeltaColumn
        {
            get => _showNominalDeltaColumn;
            set
            {
                if (value == _showNominalDeltaColumn)
                    return;
                _showNominalDeltaColumn = value;
                OnPropertyChanged();
            }
        }
        public bool MayShowSnapshotColumns
        {
            get => _mayShowSnapshotColumns;
            set
            {
                if (value == _mayShowSnapshotColumns)
                    return;
                _mayShowSnapshotColumns = value;
                OnPropertyChanged();
            }
        }

        bool _showValueColumn;
        bool _showRawValueColumn;
        bool _showNominalDeltaColumn;
        bool _mayShowSnapshotColumns;

        /// <summary>
        /// Delegates to the inner table's theme, which the constructor always creates.
        /// </summary>
        public override Theme3Base Theme => Table.Theme;

        public DateTime? WaitForClearStartTime { get; set; }

        /// <summary>
        /// Unlike the status and string view models, every theme entry is kept here; there is no
        /// in-process limit.
        /// </summary>
        public ResultViewItemTableViewModel(ResultViewItemViewModel item) : base (item)
        {
            Table = new TableViewModel
            {
                Theme = UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemTableViewModel), 
                    global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(
                        typeof(TableViewItemSettings),
                        "TableResult",
                        nameof(TableViewItemSettings.ThemeOverrides)))
            };
        }
        /// <summary>
        /// Reads `Model.Settings` rather than the `settings` parameter. The flags and decimals are
        /// set before the rebuild because `UpdateTable` reads them, the overrides are loaded before
        /// the rebuild, and the base handler runs last.
        /// </summary>
        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            TableViewItemSettings tableViewItemSettings = (TableViewItemSettings)Model.Settings;
            
            Decimals = tableViewItemSettings.ValueDecimals;
            ShowValueColumn = tableViewItemSettings.ShowValueColumn;
            ShowRawValueColumn = false;
            ShowNominalDeltaColumn = tableViewItemSettings.ShowNominalDeltaColumn;
            MayShowSnapshotColumns = tableViewItemSettings.MayShowSnapshotColumns;

            Table.Theme.LoadLocalValuesFromSerializedDictionary(tableViewItemSettings.ThemeOverrides, true);
            UpdateTable(_tableResult);
            
            base.OnOptionChanged(settings, onChange, propertyName);
        }
    }
}
