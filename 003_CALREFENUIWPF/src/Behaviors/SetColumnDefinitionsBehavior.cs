/*
 * Rebuilds a Grid's ColumnDefinitions from three attached values: Count content columns of
 * UniformWidth, with a SpacerWidth column between each pair when a spacer is set. A change to any
 * of the three reruns Update, which reads all current values. It reuses existing columns by index,
 * adds missing ones and trims the rest.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors;

public static class SetColumnDefinitionsBehavior
{
    public static readonly DependencyProperty CountProperty = DependencyProperty.RegisterAttached("Count", typeof(int), typeof(SetColumnDefinitionsBehavior), new UIPropertyMetadata(0, Update));
    public static readonly DependencyProperty UniformWidthProperty = DependencyProperty.RegisterAttached("UniformWidth", typeof(GridLength), typeof(SetColumnDefinitionsBehavior), new UIPropertyMetadata(GridLength.Auto, Update));
    public static readonly DependencyProperty SpacerWidthProperty = DependencyProperty.RegisterAttached("SpacerWidth", typeof(GridLength?), typeof(SetColumnDefinitionsBehavior), new UIPropertyMetadata(null, Update));

    public static int GetCount(Grid grid)
    {
        return (int)grid.GetValue(CountProperty);
    }

    public static void SetCount(Grid grid, int value)
    {
        grid.SetValue(CountProperty, value);
    }


    public static GridLength GetUniformWidth(Grid grid)
    {
        return (GridLength)grid.GetValue(UniformWidthProperty);
    }

    public static void SetUniformWidth(Grid grid, GridLength value)
    {
        grid.SetValue(UniformWidthProperty, value);
    }


    public static GridLength? GetSpacerWidth(Grid grid)
    {
        return (GridLength?)grid.GetValue(SpacerWidthProperty);
    }

    public static void SetSpacerWidth(Grid grid, GridLength? value)
    {
        grid.SetValue(SpacerWidthProperty, value);
    }


    private static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Grid grid) return;

        int count = GetCount(grid);
        GridLength width = GetUniformWidth(grid);
        GridLength? spacerWidth = GetSpacerWidth(grid);

        // i counts content columns, and l counts definitions written so far, which is also the
        // next index. With Count 3 and SpacerWidth 10 the layout is W,10,W,10,W, so l ends at 5;
        // with no spacer it ends at 3.
        int i = 0;
        int l = 0;
        for (; i < count; i++)
        {
            // The i > 0 test puts spacers only between content columns, never before the first
            // one.
            if (spacerWidth.HasValue && i > 0)
            {
                // An existing column at index l keeps its object and other settings; only its
                // Width is overwritten.
                if (grid.ColumnDefinitions.Count < (l + 1))
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = spacerWidth.Value
                    });
                }
                else
                {
                    grid.ColumnDefinitions[l].Width = spacerWidth.Value;
                }
                l++;
            }

            if (grid.ColumnDefinitions.Count < (l + 1))
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = width
                });
            }
            else
            {
                grid.ColumnDefinitions[l].Width = width;
            }
            l++;
        }
        // Removes surplus columns from the end. With a Count of 0 or less the loop never runs, so
        // every column is cleared.
        while (grid.ColumnDefinitions.Count > l)
        {
            grid.ColumnDefinitions.RemoveAt(grid.ColumnDefinitions.Count - 1);
        }
    }
}
