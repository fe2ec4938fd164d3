using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// A content control which allows content to be changed with a transition animation.
/// </summary>
public class TransitionControl : ContentControl
{
    /// <summary>
    /// Identifies the TransitionSelector dependency property.
    /// </summary>
    public static readonly DependencyProperty TransitionSelectorProperty;

    /// <summary>
    /// Identifies the Duration dependency property.
    /// </summary>
    public static readonly DependencyProperty DurationProperty;

    /// <summary>
    /// Identifies the EasingFunction dependency property.
    /// </summary>
    public static readonly DependencyProperty EasingFunctionProperty;

    /// <summary>
    /// Identifies the EnableTransitions dependency property.
    /// </summary>
    public static readonly DependencyProperty EnableTransitionsProperty;

    /// <summary>
    /// Set in OnContentChanged and cleared in OnRender, so each render pass builds at most one new
    /// layer.
    /// </summary>
    private bool _contentChanged;
    /// <summary>
    /// Layer holding the newest content; null while Content is null.
    /// </summary>
    private Grid _current;
    /// <summary>
    /// Outgoing layer, kept hidden in the grid while the effect draws it through OldImage.
    /// </summary>
    private Grid _previous;
    /// <summary>
    /// Counts started animations; a completion handler acts only while its id is still the latest,
    /// so a superseded fade cannot remove a newer layer.
    /// </summary>
    private int _currentAnim;
    /// <summary>
    /// Template part PART_Grid; OnRender does nothing while it is null, and a pending change is
    /// applied on the first render after the template loads.
    /// </summary>
    private Grid _grid;
    private object _oldContent;
    private object _newContent;

    static TransitionControl()
    {
        // The default selector creates a new fade effect for every transition.
        TransitionSelectorProperty = DependencyProperty.Register(
            "TransitionSelector",
            typeof(ITransitionSelector),
            typeof(TransitionControl),
            new UIPropertyMetadata(new ConstantTransitionSelector { Transition = typeof(FadeTransitionEffect) }));

        DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(TimeSpan),
            typeof(TransitionControl),
            new UIPropertyMetadata(TimeSpan.FromSeconds(0.5)));

        // This default easing instance is shared by all controls; setting EasingFunction to null
        // switches to acceleration and deceleration ratios instead.
        EasingFunctionProperty = DependencyProperty.Register(
            "EasingFunction",
            typeof(IEasingFunction),
            typeof(TransitionControl),
            new UIPropertyMetadata(new QuadraticEase()));

        EnableTransitionsProperty = DependencyProperty.Register(
            "EnableTransitions",
            typeof(bool),
            typeof(TransitionControl),
            new UIPropertyMetadata(true));

        DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionControl), new FrameworkPropertyMetadata(typeof(TransitionControl)));
        // Not focusable itself, so keyboard focus goes to the hosted content.
        FocusableProperty.OverrideMetadata(typeof(TransitionControl), new FrameworkPropertyMetadata(false));
    }

    /// <summary>
    /// Gets or sets a transition selector, which governs the transition effect that is shown when the content changes.
    /// </summary>
    /// <value>The transition selector.</value>
    public ITransitionSelector TransitionSelector
    {
        get => (ITransitionSelector)GetValue(TransitionSelectorProperty);
        set => SetValue(TransitionSelectorProperty, value);
    }

    /// <summary>
    /// Gets or sets the animation duration.
    /// </summary>
    /// <value>The animation duration.</value>
    public TimeSpan Duration
    {
        get => (TimeSpan)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    /// <summary>
    /// Gets or sets the easing function applied to the transition animation.
    /// </summary>
    /// <value>The easing function.</value>
    public IEasingFunction EasingFunction
    {
        get => (IEasingFunction)GetValue(EasingFunctionProperty);
        set => SetValue(EasingFunctionProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable transitions.
    /// </summary>
    /// <value><c>true</c> if to enable transitions; otherwise, <c>false</c>.</value>
    public bool EnableTransitions
    {
        get => (bool)GetValue(EnableTransitionsProperty);
        set => SetValue(EnableTransitionsProperty, value);
    }

    /// <summary>
    /// Called when the content changes; remembers the old and new content and schedules the transition on the next render.
    /// </summary>
    /// <param name="oldContent">The old content.</param>
    /// <param name="newContent">The new content.</param>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);

        _oldContent = oldContent;
        _newContent = newContent;
        _contentChanged = true;

        // The layers are rebuilt in OnRender, so several changes before one render produce a
        // single transition using the last recorded contents.
        InvalidateVisual();
    }

    /// <summary>
    /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
    /// </summary>
    /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        if (_grid == null || !_contentChanged)
        {
            return;
        }

        _contentChanged = false;

        // Only two layers are kept; the one hidden by the previous change is dropped now, even if
        // its fade has not completed.
        if (_previous != null)
        {
            _grid.Children.Remove(_previous);
        }

        _previous = _current;

        if (_previous != null)
        {
            // Hidden rather than Collapsed keeps the layer arranged, so its presenter can still be
            // painted through the brush below.
            _previous.Visibility = Visibility.Hidden;
        }

        // Null content creates no new layer: the old one is already hidden, so the area goes empty
        // without a transition.
        _current = Content == null ? null : new Grid();

        if (_current == null)
        {
            return;
        }

        // A fresh presenter per layer gives the new content its own visual tree while the old tree
        // is still being drawn.
        _current.Children.Add(
            new ContentPresenter
            {
                Content = Content,
                ContentTemplate = ContentTemplate,
                ContentTemplateSelector = ContentTemplateSelector,
                ContentStringFormat = ContentStringFormat
            });

        _grid.Children.Add(_current);

        // With transitions off, the new layer just covers the area; the hidden old one is removed
        // on the next change.
        if (!EnableTransitions)
        {
            return;
        }

        TransitionEffect transitionEffect = TransitionSelector.GetTransition(_oldContent, _newContent, this);

        // Progress runs from 0 to 1 over Duration; HoldEnd keeps it at 1 until the completion
        // handler clears the clock.
        DoubleAnimation transitionAnimation = new DoubleAnimation(
            0d, 1d,
            new Duration(Duration),
            FillBehavior.HoldEnd);

        // Example: if change 2 starts animation 2 while animation 1 runs, animation 1 completes
        // seeing id 2 and leaves the layers alone.
        _currentAnim++;
        int animId = _currentAnim;

        transitionAnimation.Completed += (a, b) =>
        {
            if (animId == _currentAnim)
            {
                // Once the latest fade ends, the old layer and the effect go away and the grid
                // renders without the shader.
                _grid.Children.Remove(_previous);
                _previous = null;
                _grid.Effect = null;
                transitionEffect.ApplyAnimationClock(TransitionEffect.ProgressProperty, null);
            }
        };

        if (EasingFunction != null)
        {
            transitionAnimation.EasingFunction = EasingFunction;
        }
        else
        {
            // Without easing, progress accelerates through the first half and decelerates through
            // the second.
            transitionAnimation.AccelerationRatio = 0.5;
            transitionAnimation.DecelerationRatio = 0.5;
        }

        // With no previous layer, the fade starts from a transparent image; top-left alignment
        // without stretching draws old content at its own size and place.
        transitionEffect.OldImage = _previous == null
                                        ? new VisualBrush(
                                            new Grid { Background = Brushes.Transparent })
                                        : new VisualBrush(_previous.Children[0])
                                        {
                                            Stretch = Stretch.None,
                                            AlignmentY = AlignmentY.Top,
                                            AlignmentX = AlignmentX.Left
                                        };

        transitionEffect.BeginAnimation(TransitionEffect.ProgressProperty, transitionAnimation);

        // The effect covers the whole grid, blending its current rendering with OldImage by
        // Progress.
        _grid.Effect = transitionEffect;
    }

    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A missing PART_Grid leaves _grid null and disables transitions; a part of another type
        // makes the cast throw.
        _grid = (Grid)Template.FindName("PART_Grid", this);
    }
}
