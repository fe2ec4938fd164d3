/*
 * Mirrors the Win32 bitmap info header that CreateDIBSection reads.
 */
namespace Callania.Rendering.Wpf.Gdi.Internal;

using System.Runtime.InteropServices;

internal struct BitmapInfoHeader
{
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public BitmapCompressionMode biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;

    public void Init()
    {
        // Windows reads biSize to tell which header layout it was given, so this must run before
        // use.
        biSize = (uint)Marshal.SizeOf(this);
    }
}
