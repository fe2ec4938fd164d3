/*
 * Converts this library's pens, brushes, fonts and text formats into System.Drawing objects on
 * demand, keeping one object per key so that repeated draws with the same key reuse it. Each
 * indexer looks in its own dictionary and calls the key's ToGdi only on a miss. The cache owns
 * every object it creates: Dispose releases them, and Clear releases and then forgets them.
 * Callers must not hold a returned object past the next Clear.
 */
using System;
using System.Collections.Generic;
using Callania.Rendering.Wpf.Base.Extensions;
using GdiColor = System.Drawing.Color;
using WpfColor = System.Windows.Media.Color;
using WpfBrush = Callania.Rendering.Wpf.Base.Brush;
using WpfPen = Callania.Rendering.Wpf.Base.Pen;
using WpfFont = Callania.Rendering.Wpf.Base.Font;
using GdiBrush = System.Drawing.Brush;
using GdiPen = System.Drawing.Pen;
using GdiFont = System.Drawing.Font;

namespace Callania.Rendering.Wpf.Gdi;

public class GdiObjectCache : IDisposable
{
    public GdiObjectCache()
    {
    }

    /// <summary>
    /// Keys are matched by the key types' own equality, so distinct instances that compare equal
    /// share one GDI+ object.
    /// </summary>
    private readonly Dictionary<Base.Pen, GdiPen> _penCache = new();
    private readonly Dictionary<WpfBrush, GdiBrush> _brushCache = new();
    private readonly Dictionary<WpfFont, GdiFont> _fontCache = new();

    public GdiPen this[WpfPen pen]
    {
        get
        {
            if (!_penCache.TryGetValue(pen, out var gdiPen))
            {
                // The pen's brush goes through the brush indexer first, so that brush is cached
                // and later disposed alongside the pen.
                _penCache[pen] = gdiPen = pen.ToGdi(this[pen.Brush]);
            }

            return gdiPen;
        }
    }

    public GdiBrush this[WpfBrush brush]
    {
        get
        {
            if (!_brushCache.TryGetValue(brush, out var gdiBrush))
            {
                _brushCache[brush] = gdiBrush = brush.ToGdi();
            }

            return gdiBrush;
        }
    }

    public GdiFont this[WpfFont font]
    {
        get
        {
            if (!_fontCache.TryGetValue(font, out var gdiFont))
            {
                _fontCache[font] = gdiFont = font.ToGdi();
            }

            return gdiFont;
        }
    }

    private readonly Dictionary<Base.TextFormat, System.Drawing.StringFormat> _textFormatCache = new();

    public System.Drawing.StringFormat this[Base.TextFormat textFormat]
    {
        get
        {
            if (!_textFormatCache.TryGetValue(textFormat, out var gdiFormat))
            {
                _textFormatCache[textFormat] = gdiFormat = textFormat.ToGdi();
            }

            return gdiFormat;
        }
    }

    public void Clear()
    {
        // Disposing before emptying lets every stored object be released; emptying afterwards
        // keeps disposed objects from being handed out again.
        Dispose();

        _penCache.Clear();
        _brushCache.Clear();
        _fontCache.Clear();
        _textFormatCache.Clear();
    }

    public void Dispose()
    {
        foreach (var pen in _penCache.Values)
        {
            pen.Dispose();
        }

        foreach (var brush in _brushCache.Values)
        {
            brush.Dispose();
        }

        foreach (var font in _fontCache.Values)
        {
            font.Dispose();
        }

        foreach(var textFormat in _textFormatCache.Values)
            {
                textFormat.Dispose();
        }
    }
}
