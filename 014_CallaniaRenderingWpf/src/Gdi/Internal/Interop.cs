/*
 * Win32 declarations for creating a device-independent bitmap: BitmapInfo describes its format,
 * CreateFileMapping can provide a memory section to back it, CreateDIBSection returns the bitmap
 * handle and a pointer to its pixel bits, GetDC supplies a device context, and DeleteObject frees
 * GDI handles.
 */
using System;
using System.Runtime.InteropServices;

namespace Callania.Rendering.Wpf.Gdi.Internal;

internal enum BitmapCompressionMode : uint
{
    BiRgb = 0x0,
    BiRle8 = 0x1,
    BiRle4 = 0x2,
    BiBitfields = 0x3,
    BiJpeg = 0x4,
    BiPng = 0x5
}

internal struct BitmapInfo
{
    public BitmapInfoHeader bmiHeader;

    /// <summary>
    /// Marshaled inline as one RGBQUAD, matching the single-entry color table of the native
    /// BITMAPINFO.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
    public RgbQuad[] bmiColors;
}

/// <summary>
/// Flags, so a page protection combines with section attributes, e.g. PageReadWrite |
/// SectionCommit.
/// </summary>
[Flags]
internal enum FileMapProtection : uint
{
    PageReadonly = 0x02,
    PageReadWrite = 0x04,
    PageWriteCopy = 0x08,
    PageExecuteRead = 0x20,
    PageExecuteReadWrite = 0x40,
    SectionCommit = 0x8000000,
    SectionImage = 0x1000000,
    SectionNoCache = 0x10000000,
    SectionReserve = 0x4000000
}

internal static class Interop
{
    [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
    public static extern IntPtr CreateDIBSection(
        IntPtr hdc,
        [In] ref BitmapInfo pbmi,
        uint pila,
        out IntPtr ppvBits,
        IntPtr hSection,
        uint dwOffset
    );

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern IntPtr CreateFileMapping(
        IntPtr hFile,
        IntPtr lpFileMappingAttributes,
        FileMapProtection flProtect,
        uint dwMaximumSizeHigh,
        uint dwMaximumSizeLow,
        [MarshalAs(UnmanagedType.LPTStr)] string lpName
    );

    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr GetDC(IntPtr hWnd);
}

/// <summary>
/// Field order blue, green, red, reserved follows the native RGBQUAD byte layout.
/// </summary>
internal struct RgbQuad
{
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
}
