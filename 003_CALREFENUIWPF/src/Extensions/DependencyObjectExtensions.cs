using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CALREFEN.UI.WPF.Extensions
{
    /// <summary>
    /// Extensionmethods for <see cref="DependencyObject"/>.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Enumerates the  <paramref name="d"/>s ancestors (<paramref name="d"/> itself is not included in the enumeration, its direct parent is) using logical and visual tree relations .
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateAncestors(this DependencyObject d)
        {
            // Visual and 3D nodes follow the visual parent, and all other nodes follow the logical
            // parent. The tree can switch at each step, which lets the walk go on past content
            // elements that have no visual parent.
            var ancestor = d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            while (ancestor != null)
            {
                yield return ancestor;
                ancestor = ancestor is Visual or Visual3D ? VisualTreeHelper.GetParent(ancestor) : LogicalTreeHelper.GetParent(ancestor);
            }
        }

        /// <summary>
        /// Enumerates the <paramref name="d"/>s ancestors (the anchestors are included in the enumeration) using logical and visual tree relations.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateAncestorsAndSelf(this DependencyObject d)
        {
            yield return d;
            foreach (var ancestor in d.EnumerateAncestors())
                yield return ancestor;
        }

        /// <summary>
        /// Returns the first ancestor (<paramref name="d"/>s direct parent is included) of type <typeparamref name="T"/> using logical and visual tree relations or null.
        /// </summary>
        public static T FirstAncestor<T>(this DependencyObject d) where T : class
        {
            // This walks the same mixed parent chain as EnumerateAncestors but stops at the first
            // match and does not include d itself.
            var current = d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            while (current != null)
            {
                if (current is T result)
                    return result;
                current = current is Visual or Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Returns either <paramref name="d"/> if it is a <typeparamref name="T"/> or the first ancestor of type <typeparamref name="T"/> using logical and visual tree relations or null.
        /// </summary>
        public static T FirstAncestorOrSelf<T>(this DependencyObject d) where T : class
        {
            return d as T ?? d.FirstAncestor<T>();
        }

        /// <summary>
        /// Enumerates the <paramref name="d"/>s children using the visual relation.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateChildren(this DependencyObject d)
        {
            // Visuals give their visual children; other objects give only the logical children
            // that are DependencyObjects, so strings and other plain content are skipped. A null d
            // yields nothing.
            if (d is Visual or Visual3D)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(d);
                for (int i = 0; i != childCount; i++)
                    yield return VisualTreeHelper.GetChild(d, i);
            }
            else if (d is not null)
            {
                foreach (var child in LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>())
                    yield return child;
            }
        }

        /// <summary>
        /// Enumerates the <paramref name="d"/>s descendants depth first using the visual relation.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateDescendantsDepthFirst(this DependencyObject d)
        {
            foreach (var child in d.EnumerateChildren())
            {
                yield return child;
                // Recursion is as deep as the tree, and each level adds another nested iterator.
                foreach (var descendant in child.EnumerateDescendantsDepthFirst())
                    yield return descendant;
            }
        }
        
        /// <summary>
        /// Enumerates the <paramref name="d"/>s binding expressions.
        /// </summary>
        public static IEnumerable<BindingExpression> EnumerateBindingExpressions(this DependencyObject d)
        {
            // Only locally set values are checked, so bindings that come from styles or templates
            // are not included.
            var lve = d.GetLocalValueEnumerator();
            while (lve.MoveNext())
            {
                var entry = lve.Current;
                var bindingExpression = BindingOperations.GetBindingExpression(d, entry.Property);
                if (bindingExpression != null)
                    yield return bindingExpression;
            }
        }

        /// <summary>
        /// Enumerates the <paramref name="d"/>s bindings.
        /// </summary>
        public static IEnumerable<Binding> EnumerateBindings(this DependencyObject d)
        {
            var lve = d.GetLocalValueEnumerator();
            while (lve.MoveNext())
            {
                var entry = lve.Current;
                var binding = BindingOperations.GetBinding(d, entry.Property);
                if (binding != null)
                    yield return binding;
            }
        }
    }
}
