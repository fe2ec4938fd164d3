/*
 * Describes pieces of text with subscript, superscript and search-highlight flags and turns a
 * sequence of them into XAML Run markup. Consecutive fragments with equal flags share one Run, and
 * a new Run starts whenever the flags change.
 */
using System.Collections.Generic;
using System.Text;

namespace CALREFEN.UI.WPF.Base;

public class TextFragment
{
    public string? Text { get; set; }
    public bool IsSubscript { get; set; }
    public bool IsSuperscript { get; set; }
    public bool IsSearchHighlighted { get; set; }

    /// <summary>
    /// Compares only the formatting flags, not the text, so neighbouring fragments with equal flags
    /// can share a Run.
    /// </summary>
    public bool HasSameMetaAttributesAs(TextFragment other) => IsSubscript == other.IsSubscript
                                                               && IsSuperscript == other.IsSuperscript
                                                               && IsSearchHighlighted == other.IsSearchHighlighted;
}

public static class TextFragmentExtensions
{
    public static string? ToXaml(this IEnumerable<TextFragment>? m)
    {
        if (m == null)
        {
            return null;
        }

        var sb = new StringBuilder();
        TextFragment? lastF = null;
        foreach (var f in m)
        {
            // The first fragment always opens a Run because sb is still empty, which also keeps
            // lastF from being read while it is null.
            if (sb.Length == 0 || !f.HasSameMetaAttributesAs(lastF!))
            {
                if (sb.Length > 0)
                {
                    _ = sb.Append("</Run>");
                }

                _ = sb.Append("<Run xml:space=\"preserve\"");
                // When both flags are set, subscript wins.
                if (f.IsSubscript)
                {
                    _ = sb.Append(" BaselineAlignment=\"Subscript\" FontSize=\"{ThemeLookup DefaultSubscriptFontSize}\"");
                }
                else if (f.IsSuperscript)
                {
                    _ = sb.Append(" BaselineAlignment=\"Superscript\" FontSize=\"{ThemeLookup DefaultSuperscriptFontSize}\"");
                }

                if (f.IsSearchHighlighted)
                {
                    _ = sb.Append(" Foreground=\"{ThemeLookup DefaultSearchHighlightForegroundBrush}\" Background=\"{ThemeLookup DefaultSearchHighlightBackgroundBrush}\"");
                }

                _ = sb.Append(">");
            }

            // Escaping &, < and > keeps the text literal inside the XAML; a fragment with null
            // Text throws here.
            _ = sb.Append(f.Text!.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
            lastF = f;
        }

        if (sb.Length > 0)
        {
            _ = sb.Append("</Run>");
        }

        // An empty sequence gives null rather than an empty string.
        return lastF == null ? null : sb.ToString();
    }
}
