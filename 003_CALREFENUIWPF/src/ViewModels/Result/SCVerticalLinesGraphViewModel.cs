using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Services;
using System.Windows;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a graph of vertical lines.
    /// </summary>
    public class SCVerticalLinesGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        /// <summary>
        /// Y1 defaults to 0 and Y2 to 1, so lines span 0 to 1 on the y axis until a caller sets
        /// other limits.
        /// </summary>
        private Color _strokeColor = Colors.DeepPink;
        private double _strokeThickness = 1;
        private StrokeStyle _strokeStyle;
        /// <summary>
        /// Y1 and Y2 are not checked against each other, so Y1 may end up above or below Y2.
        /// </summary>
        private double _y1;

        #endregion

        #region Properties

        #region Stroke

        /// <summary>
        /// Gets or sets the color of the stroke of the lines.
        /// </summary>
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                // Exact comparison; only a different colour notifies.
                if (value == _strokeColor) return;

                _strokeColor = value;
                OnPropertyChanged(nameof(StrokeColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeColor"/> belongs to.
        /// </summary>
        public string StrokeColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the stroke of the lines.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                if (value == _strokeThickness) return;

                _strokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeThickness"/> belongs to.
        /// </summary>
        public string StrokeThicknessThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the lines.
        /// </summary>
        public StrokeStyle StrokeStyle
        {
            get { return _strokeStyle; }
            set
            {
                // Reference comparison of stroke styles; a new but identical style still notifies.
                if (value == _strokeStyle) return;

                _strokeStyle = value;
                OnPropertyChanged(nameof(StrokeStyle));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeStyle"/> belongs to.
        /// </summary>
        public string StrokeStyleThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the upper limit of the Y axis the vertical lines are supposed to be drawn.
        /// </summary>
        public double Y1
        {
            get { return _y1; }
            set
            {
                // Each limit notifies on its own, so moving both ends raises two PropertyChanged
                // events.
                if (value == _y1) return;

                _y1 = value;
                OnPropertyChanged(nameof(Y1));
            }
        }

        /// <summary>
        /// Gets or sets the lower limit of the Y axis the vertical lines are supposed to be drawn.
        /// </summary>
        public double Y2
        {
            get { return _y2; }
            set
            {
                if (value == _y2) return;

                _y2 = value;
                OnPropertyChanged(nameof(Y2));
            }
        }

        /// <summary>
        /// Declared after its property unlike the other fields, but it is still initialised to 1
        /// before any constructor code runs.
        /// </summary>
        private double _y2 = 1;

        #endregion

        #endregion
    }
}
