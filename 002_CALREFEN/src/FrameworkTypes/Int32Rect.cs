using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A rectangle in whole units (cells, pixels), free of any UI framework.
    /// </summary>
    [Serializable]
    public struct Int32Rect
    {
        public Int32Rect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// A rect without area is empty; the default value is empty.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;
    }
}
