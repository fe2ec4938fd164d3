/*
 * Describes one table cell: its grid position and span, the value it displays, and the theme entry
 * keys for its foreground and background. Each property raises change notification only when its
 * value actually changes. Spans default to 1, so a cell covers one row and one column unless told
 * otherwise, and `TableCells` adds position and span to find the grid extent.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class TableCellViewModel : ViewModelBase
    {
        int _column;
        /// <summary>
        /// Zero-based, as assigned by `ResultViewItemTableViewModel.UpdateTable`.
        /// </summary>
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
        /// Added to `Column` to find the column where the cell ends. The default is 1.
        /// </summary>
        public int ColumnSpan
        {
            get => _columnSpan;
            set
            {
                if (value == _columnSpan)
                    return;
                _columnSpan = value;
                OnPropertyChanged();
            }
        }

        int _row;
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

        /// <summary>
        /// Added to `Row` to find the row where the cell ends. The default is 1.
        /// </summary>
        public int RowSpan
        {
            get => _rowSpan;
            set
            {
                if (value == _rowSpan)
                    return;
                _rowSpan = value;
                OnPropertyChanged();
            }
        }

        object _value;
        /// <summary>
        /// May hold a `LocalizableText`, a `LazyLocalizationString`, a raw result value or null.
        /// `==` on `object` compares references, so assigning a new but equal instance still
        /// notifies.
        /// </summary>
        public object Value
        {
            get => _value;
            set
            {
                if (value == _value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }

        string _colorThemeEntryKey;
        /// <summary>
        /// Names a theme entry, such as "ValueColor", rather than holding a colour itself.
        /// </summary>
        public string ColorThemeEntryKey
        {
            get => _colorThemeEntryKey;
            set
            {
                if (value == _colorThemeEntryKey)
                    return;
                _colorThemeEntryKey = value;
                OnPropertyChanged();
            }
        }

        string _backgroundColorThemeEntryKey;
        public string BackgroundColorThemeEntryKey
        {
            get => _backgroundColorThemeEntryKey;
            set
            {
                if (value == _backgroundColorThemeEntryKey)
                    return;
                _backgroundColorThemeEntryKey = value;
                OnPropertyChanged();
            }
        }

        bool _isInvalid;
        /// <summary>
        /// Set when the result's tolerance level is Invalid.
        /// </summary>
        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                if (value == _isInvalid)
                    return;
                _isInvalid = value;
                OnPropertyChanged();
            }
        }

        int _columnSpan = 1;
        int _rowSpan = 1;
        TableCellStyle _style;

        public TableCellStyle Style
        {
            get => _style;
            set
            {
                if (value == _style)
                    return;
                _style = value;
                OnPropertyChanged();
            }
        }
    }
}
