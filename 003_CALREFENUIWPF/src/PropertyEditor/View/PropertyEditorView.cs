/*
 * A lookless control that exposes the property editor's layout settings as dependency properties
 * so its template and nested views can bind to them. These cover scrolling, compact help, the
 * widths of the label, editor, error and description columns and their spacings, and a group style
 * that ListedView picks up. The constructor keys the default style to this type and makes the
 * control a shared-size scope.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    public class PropertyEditorView : Control
    {
        public static readonly DependencyProperty IsScrollingEnabledProperty =
            DependencyProperty.Register(nameof(IsScrollingEnabled), typeof(bool), typeof(PropertyEditorView),
                new PropertyMetadata(true));

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue. Bindings, styles and animations set
        /// the dependency property directly, so logic added to a setter would not run for them.
        /// </summary>
        public bool IsScrollingEnabled {
            get => (bool) GetValue(IsScrollingEnabledProperty);
            set => SetValue(IsScrollingEnabledProperty, value);
        }

        public static readonly DependencyProperty CompactHelpProperty=
            DependencyProperty.Register(nameof(CompactHelp), typeof(bool), typeof(PropertyEditorView),
                new PropertyMetadata(false));

        public bool CompactHelp {
            get => (bool) GetValue(CompactHelpProperty);
            set => SetValue(CompactHelpProperty, value);
        }

        public static readonly DependencyProperty LabelColumnWidthProperty =
            DependencyProperty.Register(nameof(LabelColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(GridLength.Auto));

        /// <summary>
        /// Auto lets the column size to its content; a pixel or star GridLength would fix its width
        /// or share the leftover space instead.
        /// </summary>
        public GridLength LabelColumnWidth
        {
            get => (GridLength)GetValue(LabelColumnWidthProperty);
            set => SetValue(LabelColumnWidthProperty, value);
        }

        /// <summary>
        /// The default is written as 100.0 because a default whose type differs from the registered
        /// double, such as the int 100, makes registration throw.
        /// </summary>
        public static readonly DependencyProperty LabelColumnMinWidthProperty =
            DependencyProperty.Register(nameof(LabelColumnMinWidth), typeof(double), typeof(PropertyEditorView),
                new PropertyMetadata(100.0));

        public double LabelColumnMinWidth
        {
            get => (double)GetValue(LabelColumnMinWidthProperty);
            set => SetValue(LabelColumnMinWidthProperty, value);
        }

        /// <summary>
        /// A single-argument GridLength is a fixed width in device-independent pixels: 25 here, 400
        /// for the editor, 0 for error spacing (a zero-width column) and 26 for the error column.
        /// </summary>
        public static readonly DependencyProperty EditorSpacingColumnWidthProperty =
            DependencyProperty.Register(nameof(EditorSpacingColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(25)));

        public GridLength EditorSpacingColumnWidth
        {
            get => (GridLength)GetValue(EditorSpacingColumnWidthProperty);
            set => SetValue(EditorSpacingColumnWidthProperty, value);
        }

        public static readonly DependencyProperty EditorColumnWidthProperty =
            DependencyProperty.Register(nameof(EditorColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(400)));

        public GridLength EditorColumnWidth
        {
            get => (GridLength)GetValue(EditorColumnWidthProperty);
            set => SetValue(EditorColumnWidthProperty, value);
        }

        /// <summary>
        /// Written as 0.0 for the same reason as the other double defaults; an int literal would
        /// fail registration.
        /// </summary>
        public static readonly DependencyProperty EditorColumnMaxWidthProperty =
            DependencyProperty.Register(nameof(EditorColumnMaxWidth), typeof(double), typeof(PropertyEditorView), new
                PropertyMetadata(0.0));

        public double EditorColumnMaxWidth
        {
            get => (double)GetValue(EditorColumnMaxWidthProperty);
            set => SetValue(EditorColumnMaxWidthProperty, value);
        }

        public static readonly DependencyProperty ErrorSpacingColumnWidthProperty =
            DependencyProperty.Register(nameof(ErrorSpacingColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(0)));

        public GridLength ErrorSpacingColumnWidth
        {
            get => (GridLength)GetValue(ErrorSpacingColumnWidthProperty);
            set => SetValue(ErrorSpacingColumnWidthProperty, value);
        }

        public static readonly DependencyProperty ErrorColumnWidthProperty =
            DependencyProperty.Register(nameof(ErrorColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(26)));

        public GridLength ErrorColumnWidth
        {
            get => (GridLength)GetValue(ErrorColumnWidthProperty);
            set => SetValue(ErrorColumnWidthProperty, value);
        }

        public static readonly DependencyProperty DescriptionSpacingColumnWidthProperty =
            DependencyProperty.Register(nameof(DescriptionSpacingColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(15)));

        public GridLength DescriptionSpacingColumnWidth
        {
            get => (GridLength)GetValue(DescriptionSpacingColumnWidthProperty);
            set => SetValue(DescriptionSpacingColumnWidthProperty, value);
        }

        /// <summary>
        /// One star makes the column take whatever width the other columns leave. This happens only
        /// where the template binds it to a column definition.
        /// </summary>
        public static readonly DependencyProperty DescriptionColumnWidthProperty =
            DependencyProperty.Register(nameof(DescriptionColumnWidth), typeof(GridLength), typeof(PropertyEditorView),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public GridLength DescriptionColumnWidth
        {
            get => (GridLength)GetValue(DescriptionColumnWidthProperty);
            set => SetValue(DescriptionColumnWidthProperty, value);
        }

        public static readonly DependencyProperty DescriptionColumnMinWidthProperty =
            DependencyProperty.Register(nameof(DescriptionColumnMinWidth), typeof(double), typeof(PropertyEditorView),
                new PropertyMetadata(200.0));

        public double DescriptionColumnMinWidth
        {
            get => (double)GetValue(DescriptionColumnMinWidthProperty);
            set => SetValue(DescriptionColumnMinWidthProperty, value);
        }

        /// <summary>
        /// Null by default. ListedView copies a non-null value into its own items' group styles
        /// when it has none, so setting it here gives nested lists the same grouping.
        /// </summary>
        public static readonly DependencyProperty GroupStyleProperty = 
            DependencyProperty.Register(nameof(GroupStyle), typeof(GroupStyle), typeof(PropertyEditorView),
                new PropertyMetadata(null));

        public GroupStyle GroupStyle {
            get => (GroupStyle)GetValue(GroupStyleProperty);
            set => SetValue(GroupStyleProperty, value);
        }

        public PropertyEditorView()
        {
            // Makes the theme style keyed by this type supply the template, rather than one keyed
            // by a base class.
            DefaultStyleKey = typeof(PropertyEditorView);

            // Grids inside this control whose columns share a SharedSizeGroup name get equal
            // widths across all of them, which lets separate property rows line up.
            Grid.SetIsSharedSizeScope(this, true);

            // The control itself takes no keyboard focus, so tabbing moves to the editors in its
            // template.
            Focusable = false;
        }
    }
}
