/*
 * Tests whether a point or another rectangle lies inside an Int32Rect, with edges counting as
 * inside.
 */
using CALREFEN.FrameworkTypes;

namespace CALREFEN.Toolkit.Extensions
{
    public static class Int32RectExtensions
    {
        /// <summary>
        /// Both far edges use &gt;=, so a point at X + Width is inside; an empty rectangle contains
        /// nothing.
        /// </summary>
        public static bool Contains(this Int32Rect m, Point p) =>
            !m.IsEmpty &&
            m.X <= p.X &&
            m.X + m.Width >= p.X &&
            m.Y <= p.Y &&
            m.Y + m.Height >= p.Y;

        /// <summary>
        /// This is false if either rectangle is empty.
        /// </summary>
        public static bool Contains(this Int32Rect m, Int32Rect rect) =>
            !m.IsEmpty &&
            !rect.IsEmpty &&
            m.X <= rect.X &&
            m.Y <= rect.Y &&
            m.X + m.Width >= rect.X + rect.Width &&
            m.Y + m.Height >= rect.Y + rect.Height;
    }
}
