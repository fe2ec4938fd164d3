/*
 * Holds the text, font size, text color and background color of a chart text item, and raises a
 * change notification through ViewModelBase only when a setter receives a different value.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class SCChartTextViewModel : ViewModelBase
    {
        private LazyLocalizationString _text;
        public LazyLocalizationString Text
        {
            get => _text;
            set
            {
                if (value == _text)
                {
                    return;
                }
                
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Starts at 0 and is not range checked, so zero or negative sizes are stored as given.
        /// </summary>
        private double _fontSize;
        public double FontSize
        {
            get => _fontSize;
            set
            {
                if (value == _fontSize)
                {
                    return;
                }
                
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Both colors start as default(Color), with all four channels zero, which is fully
        /// transparent.
        /// </summary>
        private Color _textColor;
        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (value == _textColor)
                {
                    return;
                }
                
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        private Color _backgroundColor;

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (value == _backgroundColor)
                {
                    return;
                }
                
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }
    }
}
