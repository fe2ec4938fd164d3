using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace CALREFEN.GalmeDor.Helpers
{
    /// <summary>
    /// Provides an easy way to find controls in a visual tree.
    /// </summary>
    public static class VisualTreeSearcher
    {
        /// <summary>
        /// Finds the first child of a visual in a visual tree of a specific type.
        /// </summary>
        /// <typeparam name="T">The expected type.</typeparam>
        /// <param name="dpob">The visual to start search.</param>
        /// <returns>The resulting child.</returns>
        public static T FindChildVisualOfType<T>(DependencyObject dpob)
            where T : DependencyObject
        {
            // Find all children
            var count = VisualTreeHelper.GetChildrenCount(dpob);

            // Searches recursively each child with this method
            for (var i = 0; i < count; i++)
            {
                // Depth-first search: a match at a shallower level of an earlier branch wins over
                // later siblings.
                var child = VisualTreeHelper.GetChild(dpob, i);
                if (child is T result)
                {
                    return result;
                }

                var targetType = FindChildVisualOfType<T>(child);
                if (targetType is not null)
                {
                    return targetType;
                }
            }

            // Otherwise returns null
            return null;
        }

        /// <summary>
        /// Finds all children of a visual in a visual tree of a specific type.
        /// </summary>
        /// <typeparam name="T">The expected type.</typeparam>
        /// <param name="dpob">The visual to start search.</param>
        /// <returns>The resulting children.</returns>
        public static List<T> FindChildVisualsOfType<T>(DependencyObject dpob)
            where T : DependencyObject
        {
            var list = new List<T>();
            
            // Find all children
            var count = VisualTreeHelper.GetChildrenCount(dpob);

            // Searches recursively each child with this method
            for (var i = 0; i < count; i++)
            {
                // Results are in depth-first pre-order, parent before its descendants; nested
                // matches are included too.
                var child = VisualTreeHelper.GetChild(dpob, i);
                if (child is T result)
                {
                    list.Add(result);
                }

                var targetTypes = FindChildVisualsOfType<T>(child);
                foreach (var targetType in targetTypes)
                {
                    list.Add(targetType);
                }
            }
            
            return list;
        }
        
        /// <summary>
        /// Finds first parent in a visual tree of specific type or null if there is no such parent.
        /// </summary>
        /// <typeparam name="T">The type of the visual required.</typeparam>
        /// <param name="obj">The starting visual element.</param>
        /// <returns>Returns a reference to the found element or null if there is no such element.</returns>
        public static T FindVisualParentOfType<T>(DependencyObject obj) where T : DependencyObject
        {
            // The starting element itself is never returned, even when it is of type T.
            DependencyObject element = obj;

            while (element != null)
            {
                // GetParent returns null at the root, which ends the loop with no match.
                element = VisualTreeHelper.GetParent(element);
                if (element is T targetType)
                {
                    return targetType;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the root element in logical tree for the specified element.
        /// </summary>
        /// <param name="obj">The starting visual element.</param>
        /// <returns>Returns the root element in logical tree.</returns>
        public static DependencyObject FindLogicalRoot(DependencyObject obj)
        {
            DependencyObject result = obj;
            DependencyObject parent = result;

            while (parent != null)
            {
                // Walks logical parents only, so an element in a template without a logical parent
                // is its own root.
                parent = LogicalTreeHelper.GetParent(result);

                if (parent != null)
                    result = parent;
            }

            return result;
        }

        /// <summary>
        /// Finds a specific child visual in visual tree that has specific name.
        /// </summary>
        /// <param name="dpob">The parent of the visual tree.</param>
        /// <param name="name">The name of the visual required.</param>
        /// <returns>The required child or null if there is no visual with specific name.</returns>
        public static FrameworkElement FindChildVisualByName(DependencyObject dpob, string name)
        {
            if (dpob is null)
            {
                return null;
            }

            // Find child count
            var count = VisualTreeHelper.GetChildrenCount(dpob);
            
            // First checks all direct children by name, so the shallowest match at this level wins
            // before any descent.
            for (var i = 0; i < count; ++i)
            {
                var child = VisualTreeHelper.GetChild(dpob, i) as FrameworkElement;

                if (child is not null)
                {
                    if (child.Name == name)
                    {
                        return child;
                    }
                }
            }

            // Only then descends into each child in order; this makes the search breadth-first per
            // level, not globally.
            for (var i = 0; i < count; ++i)
            {
                var foundElement = FindChildVisualByName(VisualTreeHelper.GetChild(dpob, i), name);
                    
                if (foundElement is not null)
                {
                    return foundElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the root of the visual tree for the specified element.
        /// </summary>
        /// <param name="initial">The initial element for which root should be found.</param>
        /// <returns>Returns the root of visual tree.</returns>
        public static DependencyObject FindVisualTreeRoot(DependencyObject initial)
        {
            var root = initial;
            var result = initial;

            while (root is not null)
            {
                // Remembers the last non-null element, which is the root once no parent remains.
                result = root;
                // VisualTreeHelper only accepts Visual and Visual3D, so other objects such as
                // content elements climb through the logical tree instead.
                if (root is Visual || root is System.Windows.Media.Media3D.Visual3D)
                {
                    root = VisualTreeHelper.GetParent(root);
                }
                else
                {// If we do not find visual tree, we need to find logical tree to make sure we are not in the middle of it
                    root = LogicalTreeHelper.GetParent(root);
                }
            }

            return result;
        }
    }
}
