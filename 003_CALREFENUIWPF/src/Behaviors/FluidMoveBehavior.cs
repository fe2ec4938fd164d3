/*
 * On every layout pass of the attached panel, each child's layout position relative to the panel
 * is recorded, and a child whose position differs from the previous pass gets a TranslateTransform
 * that starts at its old place and animates to zero. The position dictionary is the only state
 * carried between passes, so the first pass after attaching animates nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xaml.Behaviors;

namespace CALREFEN.UI.WPF.Behaviors;

/// <summary>
/// Slides the children of a panel from their old to their new place whenever the layout moves them
/// (e.g. a command bar whose buttons come and go).
/// </summary>
public class FluidMoveBehavior : Behavior<Panel>
{
    private readonly Dictionary<UIElement, Point> _positions = new();

    public Duration Duration { get; set; } = new(TimeSpan.FromMilliseconds(200));

    protected override void OnAttached()
    {
        AssociatedObject.LayoutUpdated += OnLayoutUpdated;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
        _positions.Clear();
    }

    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        var panel = AssociatedObject;
        if (panel == null) return;
        var current = new Dictionary<UIElement, Point>();
        foreach (UIElement child in panel.Children)
        {
            var position = child.TranslatePoint(new Point(), panel);
            // TranslatePoint includes a running render transform, so its offset is taken off to
            // get the layout position; without this a child in mid-animation would look moved on
            // every pass.
            if (child.RenderTransform is TranslateTransform shift) position -= new Vector(shift.X, shift.Y);
            current[child] = position;
            if (_positions.TryGetValue(child, out var old) && old != position)
            {
                // Example: a child moving from (0,0) to (40,0) starts at offset (-40,0), so it is
                // drawn at its old place, then slides right to 0.
                var transform = new TranslateTransform(old.X - position.X, old.Y - position.Y);
                child.RenderTransform = transform;
                transform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(0, Duration));
                transform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, Duration));
            }
        }

        // Rebuilt from this pass only, so children that left the panel are dropped.
        _positions.Clear();
        foreach (var entry in current) _positions[entry.Key] = entry.Value;
    }
}
