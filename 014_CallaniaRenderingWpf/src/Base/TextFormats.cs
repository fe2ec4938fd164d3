/*
 * Shared TextFormat instances for common alignments, all flowing left to right. Default and
 * LeftAligned are separate objects with equal settings, so comparing them by reference gives
 * false.
 */
namespace Callania.Rendering.Wpf.Base
{
    public static class TextFormats
    {
        public static readonly TextFormat Default = new TextFormat(System.Windows.TextAlignment.Left);
        public static readonly TextFormat LeftAligned = new TextFormat(System.Windows.TextAlignment.Left);
        public static readonly TextFormat RightAligned = new TextFormat(System.Windows.TextAlignment.Right);
        public static readonly TextFormat Centered = new TextFormat(System.Windows.TextAlignment.Center);
        public static readonly TextFormat Justified = new TextFormat(System.Windows.TextAlignment.Justify);
    }
}
