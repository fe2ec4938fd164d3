/*
 * Hosts one UIElement on the adorner layer over an adorned element. It exposes that element as the
 * adorner's only visual child and stretches it to the adorner's full arranged size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Microsoft.Expression.Interactivity.Layout
{
    public class AdornerContainer : Adorner
    {
        private UIElement? child;

        public UIElement? Child
        {
            get => child;
            set
            {
                AddVisualChild(value);
                child = value;
            }
        }
        protected override int VisualChildrenCount => child != null ? 1 : 0;

        public AdornerContainer(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is placed at the origin and given the whole final size.
            child?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 maps to the child only when one is set; any other index is passed to the
            // base class.
            if (index == 0 && child != null) return child;
            return base.GetVisualChild(index);
        }
    }
}
