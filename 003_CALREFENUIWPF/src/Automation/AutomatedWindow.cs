/*
 * Finds exactly one visible button in a window from a text clue and wraps it for automation. The
 * search walks the window's visual tree depth first. It keeps only buttons whose ancestors are all
 * shown and not fully transparent. It then tests the clue against the tooltip, the name, inner
 * text blocks and glyph icon keys. Zero or several matches raise an exception instead of returning
 * a button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Resources.Icons;

namespace CALREFEN.UI.WPF.Automation;

public class AutomatedWindow
{
    private readonly Window _window;

    internal AutomatedWindow(Window window)
    {
        _window = window;
    }

    public AutomatedButton FindButton(string context)
    {
        var matchingButtons = _window.EnumerateVisualDescendantsDepthFirst()
            .OfType<ButtonBase>()
            .Where(button =>
            {
                // A button is skipped if it or any ancestor element is hidden or has zero opacity,
                // so copies that cannot be seen do not count as matches.
                if (button.EnumerateAncestorsAndSelf()
                    .OfType<UIElement>()
                    .Any(x => !x.IsVisible || x.Opacity == 0))
                {
                    return false;
                }

                // Every test below ignores case under the current culture; a missing tooltip gives
                // null, which never equals the clue.
                if (context.Equals(button.ToolTip?.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }

                if (context.Equals(button.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }

                if (button.EnumerateVisualDescendantsDepthFirst()
                    .OfType<TextBlock>()
                    .Select(x => x.Text)
                    .Any(x => context.Equals(x, StringComparison.CurrentCultureIgnoreCase)))
                {
                    return true;
                }

                // Each "Icon" substring is removed from the icon key before comparing, so a key
                // such as AddIcon matches the clue "add".
                if (button.EnumerateVisualDescendantsDepthFirst()
                    .OfType<GlyphIcon>()
                    .Select(x => x.KnownGlyphIconResourceKey?.Replace("Icon", ""))
                    .Any(x => context.Equals(x, StringComparison.CurrentCultureIgnoreCase)))
                {
                    return true;
                }

                return false;
            })
            .ToList();

        // Ambiguity is an error rather than picking the first match, so a clue must identify one
        // button.
        if (matchingButtons.Count == 0)
        {
            throw new Exception("No button with context '" + context + "' found.");
        }

        if (matchingButtons.Count > 1)
        {
            throw new Exception($"More than one button ({matchingButtons.Count}) with context '{context}' found.");
        }

        return new AutomatedButton(matchingButtons[0]);
    }
}
