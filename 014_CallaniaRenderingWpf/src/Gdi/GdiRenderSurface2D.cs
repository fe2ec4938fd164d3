/*
 * Draws with System.Drawing into a DIB section backed by an anonymous file mapping, then copies
 * those pixels into a WPF WriteableBitmap shown in the base class's Image. Resize builds the full
 * set of objects for the new size before it releases the old set. PushBuffer relies on an earlier
 * Resize with a positive size.
 */
namespace Callania.Rendering.Wpf.Gdi;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Callania.Rendering.Wpf.Base;
using Base.Extensions;
using Gdi.Internal;
using SDI = System.Drawing.Imaging;
using IntPtr = System.IntPtr;
using Color = System.Drawing.Color;
using Int32 = System.Int32;
using Bitmap = System.Drawing.Bitmap;

/// <summary>
/// System.Drawing render surface
/// </summary>
public class GdiRenderSurface2D : RenderSurface2DBase
{
    /// <summary>
    /// Creates a new instance
    /// </summary>
    public GdiRenderSurface2D()
    {
        AlwaysFlattenPaths = true;
    }

    #region Rendering properties

    /// <summary>
    /// Gets or sets a value indicating whether paths are always flattened when rendered.
    /// </summary>
    public bool AlwaysFlattenPaths { get; set; }

    #endregion

    #region RenderSurface2DBase Implementation

    /// <summary>
    /// Handles for the current DIB section and its mapping, plus the buffer geometry and pixel
    /// pointer; they are zero while the control has no area.
    /// </summary>
    private IntPtr _dibHandle;
    private IntPtr _fileHandle;
    private int _stride;
    private int _bufferSize;
    private IntPtr _ptr;
    private Bitmap? _bitmap;

    private WriteableBitmap? _imageSource;

    /// <summary>
    /// Implement this method to connect the buffer to the actual display.
    /// </summary>
    protected override void PushBuffer()
    {
        // Copies the whole buffer from the DIB memory; both sides store 32-bit premultiplied BGRA,
        // so no pixel conversion is needed.
        _imageSource!.WritePixels(new Int32Rect(0, 0, _bitmap!.Width, _bitmap.Height),
            _ptr, _bufferSize, _stride);
        Image.Source = _imageSource;
    }

    /// <summary>
    /// Resizes the render target to fit the new control size.
    /// </summary>
    /// <param name="newSize">The new size.</param>
    protected override void Resize(Size newSize)
    {
        // The old resources are kept aside and released only once their replacements exist.
        var fileHandle = _fileHandle;
        var dibHandle = _dibHandle;
        var bitmap = _bitmap;
        var renderer = Renderer;

        // Fractional sizes are truncated, e.g. 100.7 becomes 100.
        var width = (int)newSize.Width;
        var height = (int)newSize.Height;

        if (width > 0 && height > 0)
        {
            // Four bytes per pixel: a 100 × 50 surface gives a stride of 400 and a buffer of 20000
            // bytes.
            _stride = width * 4;
            _bufferSize = height * _stride;
            var hdc = Interop.GetDC(IntPtr.Zero);
            var bitmapInfo = new BitmapInfo
            {
                bmiHeader = new BitmapInfoHeader
                {
                    biWidth = width,
                    biHeight = height,
                    biPlanes = 1,
                    biBitCount = 32,
                    biCompression = BitmapCompressionMode.BiRgb
                }
            };

            bitmapInfo.bmiHeader.Init();

            // A handle of -1 requests a mapping backed by the paging file instead of a disk file,
            // sized to the pixel buffer.
            _fileHandle = Interop.CreateFileMapping(new IntPtr(-1), IntPtr.Zero,
                FileMapProtection.PageReadWrite, 0, (uint)_bufferSize, null);
            // The DIB section takes its memory from that mapping and returns the pixel address in
            // _ptr.
            _dibHandle = Interop.CreateDIBSection(hdc, ref bitmapInfo, 0, out _ptr, _fileHandle, 0);
            ReleaseDC(IntPtr.Zero, hdc);

            // This Bitmap wraps that same memory, so GDI+ drawing lands directly in the buffer
            // that PushBuffer reads.
            _bitmap = new Bitmap(width, height, _stride, SDI.PixelFormat.Format32bppPArgb, _ptr);
            Renderer = CreateRenderer(_bitmap, newSize, AlwaysFlattenPaths);
            // Creating the WriteableBitmap through the Dispatcher places it on the thread that
            // owns the Image.
            _imageSource = Dispatcher.Invoke(() => new WriteableBitmap(width, height,
                96, 96, PixelFormats.Pbgra32, null));
        }
        else
        {
            // A zero or negative dimension leaves no surface: the handles and renderer are cleared
            // and the Image shows nothing.
            _fileHandle = IntPtr.Zero;
            _dibHandle = IntPtr.Zero;
            _ptr = IntPtr.Zero;
            _bitmap = null;
            Renderer = null;
            _imageSource = null;
            Dispatcher.Invoke(() => Image.Source = null);
        }

        // With no previous renderer, there is no earlier set to release.
        if (renderer == null)
        {
            return;
        }

        // The renderer goes first because its Graphics draws on the bitmap; the bitmap goes before
        // the DIB and the mapping whose memory it wraps.
        renderer.Dispose();
        bitmap!.Dispose();
        Interop.DeleteObject(dibHandle);
        CloseHandle(fileHandle);
    }

    protected virtual IRenderer2D CreateRenderer(Bitmap bitmap, Size viewportSize, bool alwaysFlattenPaths) => 
        new GdiRenderer2D(bitmap, viewportSize, alwaysFlattenPaths);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr hObject);

    /// <summary>
    /// Implement to release back buffer and front buffer resources.
    /// </summary>
    protected override void CleanUp()
    {
        // The bitmap is released before the DIB section and the mapping that own its memory.
        _bitmap?.Dispose();
        _bitmap = null;
        _imageSource = null;
        Interop.DeleteObject(_dibHandle);
        CloseHandle(_fileHandle);
    }

    #endregion
}
