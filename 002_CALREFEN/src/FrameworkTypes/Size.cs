using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A width and height, free of any UI framework.
    /// </summary>
    [Serializable]
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
