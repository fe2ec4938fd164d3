namespace Callania.Rendering.Wpf.Base
{
    using Callania.Rendering.Wpf.Base.Extensions;
    using System.Drawing;
    using System.Windows;

    /// <summary>
    /// Describes the alignment and flow direction of a text and converts them into GDI's <see cref="StringFormat"/>.
    /// </summary>
    public class TextFormat
    {
        /// <summary>
        /// Gets a <see cref="TextAlignment"/> value that indicates whether text is aligned to the left, right, or center within the given bounding rectangle.
        /// </summary>
        public TextAlignment TextAlignment { get; }

        /// <summary>
        /// The direction in which the text flows.
        /// </summary>
        public FlowDirection FlowDirection { get; }

        /// <summary>
        /// Creates a new instance of an TextFormat with the given <paramref name="textAlignment"/> and <paramref name="flowDirection"/>.
        /// </summary>
        /// <param name="textAlignment">Gets a <see cref="TextAlignment"/> value that indicates whether text is aligned to the left, right, or center within the given bounding rectangle.</param>
        /// <param name="flowDirection">The direction in which the text flows.</param>
        public TextFormat(TextAlignment textAlignment, FlowDirection flowDirection = FlowDirection.LeftToRight)
        {
            // The values are stored as given and never change afterwards.
            FlowDirection = flowDirection;
            TextAlignment = textAlignment;
        }

        /// <summary>
        /// Creates a new instance of <see cref="StringFormat"/> with the converted values of this <see cref="TextFormat"/>.
        /// </summary>
        public StringFormat ToGdi()
            => new StringFormat
            {
                Alignment = TextAlignment.ToGdi(FlowDirection)
            };
    }
}
