/*
 * Edits a TrendGraphStyle value through separate bindable fields plus a mode selector inherited
 * from the base class. Each editable setter stores its field, raises a change notification and
 * then rebuilds a complete TrendGraphStyle from the selected kind and all stored fields, assigning
 * it to Value. In the other direction, OnUpdate copies the current Value back into the fields and
 * derives the two display flags from the kind. HasZeroLineY and IsColumnMode are derived only
 * there and never feed back into the style.
 */
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using System;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class TrendGraphStylePropertyViewModel : MultiModePropertyViewModel<TrendGraphStyleKind>
    {
        #region Private Fields

        bool _fromNominal;
        double _zeroLineY;
        bool _hasZeroLineY;
        double _columnWidth;
        bool _uniformColumnWidth;
        bool _isColumnMode;

        #endregion //Private Fields

        #region Properties

        public TrendGraphStyle TrendGraphStyle
        {
            get => (TrendGraphStyle)Value!;
            set => Value = value;
        }

        /// <summary>
        /// Rebuilds the whole style from the selected kind and the current fields. If no kind is
        /// selected, GetValueOrDefault yields the enum's default value. HasZeroLineY is not part of
        /// the new style.
        /// </summary>
        void SetTrendGraphStyle()
            => TrendGraphStyle = new TrendGraphStyle(Mode.SelectedValue!.GetValueOrDefault(), _fromNominal, _zeroLineY, _columnWidth, _uniformColumnWidth);

        public bool FromNominal
        {
            get => _fromNominal;
            set
            {
                if (value == _fromNominal)
                    return;

                _fromNominal = value;
                OnPropertyChanged(nameof(FromNominal));
                SetTrendGraphStyle();
            }
        }

        public double ZeroLineY
        {
            get => _zeroLineY;
            set
            {
                if (value == _zeroLineY)
                    return;

                _zeroLineY = value;
                OnPropertyChanged(nameof(ZeroLineY));
                SetTrendGraphStyle();
            }
        }

        /// <summary>
        /// Set only from OnUpdate, from the style kind. It does not rebuild the style, because the
        /// zero line value itself is always carried in ZeroLineY.
        /// </summary>
        public bool HasZeroLineY
        {
            get => _hasZeroLineY;
            set
            {
                if (value == _hasZeroLineY)
                    return;

                _hasZeroLineY = value;
                OnPropertyChanged(nameof(HasZeroLineY));
            }
        }

        public double ColumnWidth
        {
            get => _columnWidth;
            set
            {
                if (value == _columnWidth)
                    return;

                // Clamps to the range 0..1: an input of 1.5 becomes 1 and an input of -0.2 becomes
                // 0.
                var newWidth = System.Math.Max(0, System.Math.Min(1, value));

                // Checked again after clamping: if the current width is 1 and the input is 1.5,
                // the clamped width is still 1, so nothing is raised or rebuilt.
                if (newWidth == _columnWidth)
                    return;

                _columnWidth = newWidth;
                OnPropertyChanged(nameof(ColumnWidth));
                SetTrendGraphStyle();
            }
        }

        public bool UniformColumnWidth
        {
            get => _uniformColumnWidth;
            set
            {
                if (value == _uniformColumnWidth)
                    return;

                _uniformColumnWidth = value;
                OnPropertyChanged(nameof(UniformColumnWidth));
                SetTrendGraphStyle();
            }
        }

        /// <summary>
        /// Like HasZeroLineY, this is a derived flag set only in OnUpdate and never written into
        /// the style.
        /// </summary>
        public bool IsColumnMode
        {
            get => _isColumnMode;
            set
            {
                if (value == _isColumnMode)
                    return;

                _isColumnMode = value;
                OnPropertyChanged(nameof(IsColumnMode));
            }
        }

        #endregion //Properties

        #region Constructors

        public TrendGraphStylePropertyViewModel(IProperty model)
            : base(model, true)
        {
            // Seeds the mode selector with the kind of the current Value, so Value must already
            // hold a TrendGraphStyle when this runs.
            InitMode(TrendGraphStyle.TrendGraphStyleKind);
        }

        #endregion //Constructors

        #region Event Handlers

        /// <summary>
        /// A new kind selection rebuilds the style with that kind and the unchanged fields.
        /// </summary>
        protected override void OnModeSelectedValueChanged(object? sender, EventArgs e)
            => SetTrendGraphStyle();

        /// <summary>
        /// Writes the backing fields directly rather than through the setters, so copying from
        /// Value does not rebuild and reassign Value; a notification is raised only for fields that
        /// actually differ.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_fromNominal != TrendGraphStyle.FromNominal)
            {
                _fromNominal = TrendGraphStyle.FromNominal;
                OnPropertyChanged(nameof(FromNominal));
            }

            if (_zeroLineY != TrendGraphStyle.ZeroLineY)
            {
                _zeroLineY = TrendGraphStyle.ZeroLineY;
                OnPropertyChanged(nameof(ZeroLineY));
            }

            if (_columnWidth != TrendGraphStyle.ColumnWidth)
            {
                _columnWidth = TrendGraphStyle.ColumnWidth;
                OnPropertyChanged(nameof(ColumnWidth));
            }

            if (_uniformColumnWidth != TrendGraphStyle.UniformColumnWidth)
            {
                _uniformColumnWidth = TrendGraphStyle.UniformColumnWidth;
                OnPropertyChanged(nameof(UniformColumnWidth));
            }

            Mode.SelectedValue = TrendGraphStyle.TrendGraphStyleKind;
            // The zero line applies to Column, ColumnGroup and ColumnStacked, while IsColumnMode
            // is true for Column alone. For example, ColumnStacked gives HasZeroLineY true and
            // IsColumnMode false.
            HasZeroLineY = TrendGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Column ||
                TrendGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.ColumnGroup ||
                TrendGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.ColumnStacked;
            IsColumnMode = TrendGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Column;
        }

        /// <summary>
        /// Bindings target the typed TrendGraphStyle wrapper rather than Value, so they need their
        /// own notification here.
        /// </summary>
        protected override void OnValueChanged()
            => OnPropertyChanged(nameof(TrendGraphStyle));

        #endregion //Event Handlers
    }
}
