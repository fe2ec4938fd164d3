/*
 * Keeps a Grid's RowDefinitions in step with three attached values: Count content rows of
 * UniformHeight, separated by SpacerHeight rows when a spacer is set. Changing any of them reruns
 * Update, which rereads all three, overwrites heights of rows already present, appends missing
 * rows and drops extras.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors;

public static class SetRowDefinitionsBehavior
{
    public static readonly DependencyProperty CountProperty = DependencyProperty.RegisterAttached("Count", typeof(int), typeof(SetRowDefinitionsBehavior), new UIPropertyMetadata(0, Update));
    public static readonly DependencyProperty UniformHeightProperty = DependencyProperty.RegisterAttached("UniformHeight", typeof(GridLength), typeof(SetRowDefinitionsBehavior), new UIPropertyMetadata(GridLength.Auto, Update));
    public static readonly DependencyProperty SpacerHeightProperty = DependencyProperty.RegisterAttached("SpacerHeight", typeof(GridLength?), typeof(SetRowDefinitionsBehavior), new UIPropertyMetadata(null, Update));

    public static int GetCount(Grid grid)
    {
        return (int)grid.GetValue(CountProperty);
    }

    public static void SetCount(Grid grid, int value)
    {
        grid.SetValue(CountProperty, value);
    }


    public static GridLength GetUniformHeight(Grid grid)
    {
        return (GridLength)grid.GetValue(UniformHeightProperty);
    }

    public static void SetUniformHeight(Grid grid, GridLength value)
    {
        grid.SetValue(UniformHeightProperty, value);
    }


    public static GridLength? GetSpacerHeight(Grid grid)
    {
        return (GridLength?)grid.GetValue(SpacerHeightProperty);
    }

    public static void SetSpacerHeight(Grid grid, GridLength? value)
    {
        grid.SetValue(SpacerHeightProperty, value);
    }

    private static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Grid grid) return;

        int count = GetCount(grid);
        GridLength height = GetUniformHeight(grid);
        GridLength? spacerHeight = GetSpacerHeight(grid);

        int i = 0;
        // l is the next row index to write. For Count 2 with SpacerHeight 8 the rows become H,8,H
        // and l ends at 3; without a spacer, Count 2 gives H,H.
        int l = 0;
        for (; i < count; i++)
        {
            // Skipping i == 0 means no spacer row appears above the first content row.
            if (spacerHeight.HasValue && i > 0)
            {
                if (grid.RowDefinitions.Count < l + 1)
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = spacerHeight.Value
                    });
                }
                else
                {
                    grid.RowDefinitions[l].Height = spacerHeight.Value;
                }
                l++;
            }

            // Rows already defined, for example in XAML, are reused in place, so only their Height
            // changes.
            if (grid.RowDefinitions.Count < l + 1)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = height
                });
            }
            else
            {
                grid.RowDefinitions[l].Height = height;
            }
            l++;
        }
        // Trims from the end down to l rows. A Count of 0 or a negative value therefore removes
        // every row.
        while (grid.RowDefinitions.Count > l)
        {
            grid.RowDefinitions.RemoveAt(grid.RowDefinitions.Count - 1);
        }
    }
}
