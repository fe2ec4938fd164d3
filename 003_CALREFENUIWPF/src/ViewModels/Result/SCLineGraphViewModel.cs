using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Factories;
using CALREFEN.UI.WPF.Modifiers;
using CALREFEN.UI.WPF.Services;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a line chart.
    /// </summary>
    public class SCLineGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        private Color _strokeColor = Colors.DeepPink;
        private double _strokeThickness = 1;
        /// <summary>
        /// Null until assigned; the view decides how a missing stroke style is drawn.
        /// </summary>
        private StrokeStyle _strokeStyle;
        /// <summary>
        /// False by default, so lines are drawn only across their data unless a caller opts in.
        /// </summary>
        private bool _extendToInfinity;

        #endregion

        #region Properties

        #region Stroke

        /// <summary>
        /// Gets or sets the color of the stroke of the line.
        /// </summary>
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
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
        /// Gets or sets the thickness of the stroke of the line.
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
        /// Gets or sets the stroke style of the line.
        /// </summary>
        public StrokeStyle StrokeStyle
        {
            get { return _strokeStyle; }
            set
            {
                // StrokeStyle is compared with ==, so a distinct instance with identical settings
                // still counts as a change.
                if (value == _strokeStyle) return;

                _strokeStyle = value;
                OnPropertyChanged(nameof(StrokeStyle));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeStyle"/> belongs to.
        /// </summary>
        public string StrokeStyleThemeEntryKey { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Gets whether the line should be drawn to infinity.
        /// </summary>
        public bool ExtendToInfinity
        {
            get { return _extendToInfinity; }
            set
            {
                // The same guard as the stroke setters; only an actual toggle notifies.
                if (value == _extendToInfinity) return;

               _extendToInfinity= value;
                OnPropertyChanged(nameof(ExtendToInfinity));
            }
        }
    }
}
