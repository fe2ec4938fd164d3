using CALREFEN.Composables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Provides helpful extensions to the composable framework
    /// </summary>
    public static class ComposableExtensions
    {
        /// <summary>
        /// Searches all child elements recursively (depth first) that match the specific search criteria.
        /// </summary>
        /// <typeparam name="TType">Type of the Composable Component to search</typeparam>
        /// <param name="composable">The start component of the search.</param>
        /// <returns>The first child that fulfils the search criteria or null</returns>
        public static TType SearchChildren<TType>(this IComposable composable) where TType : class, IComposable
        {
            // Checks each child before descending into it, so a matching child wins over any
            // deeper match found beneath an earlier sibling's subtree only in visiting order.
            var childs = composable.GetChildComponents();
            foreach (var child in childs)
            {
                if (child is TType searchedComposable)
                {
                    return searchedComposable;
                }
                // Recurses into a non-matching child before moving to the next sibling, which
                // makes the search depth first.
                searchedComposable = child.SearchChildren<TType>();
                if (searchedComposable is not null)
                {
                    return searchedComposable;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches all child elements recursively (depth first) that match the specific search criteria.
        /// </summary>
        /// <param name="composable">The start component of the search.</param>
        /// <param name="uniqueID">The unique id of the searched composable</param>
        /// <returns>The first child that fulfils the search criteria or null</returns>
        public static IComposable SearchChildren(this IComposable composable, Guid uniqueID)
        {
            var childs = composable.GetChildComponents();
            foreach (var child in childs)
            {
                // Returns the first component in depth-first order whose id matches; the start
                // component itself is never compared.
                if (child.UniqueID.Equals(uniqueID))
                {
                    return child;
                }
                var searchedComposable = child.SearchChildren(uniqueID);
                if (searchedComposable is not null)
                {
                    return searchedComposable;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches all parent elements recursively (depth first) that match the specific search criteria.
        /// </summary>
        /// <typeparam name="TType">Type of the Composable Component to search</typeparam>
        /// <param name="composable">The start component of the search.</param>
        /// <returns>The first parent component that fulfils the search criteria or null</returns>
        public static TType SearchParents<TType>(this IComposable composable) where TType : class, IComposable
        {
            // Walks upward through every parent; with several parents the first match in the
            // parents' enumeration order wins.
            foreach (var parentComposable in composable.ParentComponents.Values)
            {
                if (parentComposable is TType searchedComposable)
                {
                    return searchedComposable;
                }
                searchedComposable = parentComposable.SearchParents<TType>();
                if (searchedComposable is not null)
                {
                    return searchedComposable;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all paths as collection of IComposable objects to all root components of this project.
        ///
        /// The first entry in each collection is a direct parent of this component and the last entry in each collection is
        /// a root component. Always be aware, that there might be more then one IReadonlyCollection in the final collection!
        /// </summary>
        public static IReadOnlyCollection<IReadOnlyCollection<IComposable>> GetPathsToRoots(this IComposable composable)
        {
            var paths = new List<IReadOnlyCollection<IComposable>>(); // this list will contain all root paths for individual composables
            // this function is our recursive function that will collect all paths for a specific component
            void Collect(IComposable e, IComposable[] path)
            {
                // if this is true we have a loop, which should never happen.
                if (path.Contains(e)) return;

                // Copies the path into a new array so sibling branches do not share or overwrite
                // each other's paths.
                path = path.Concat(new[] { e }).ToArray();
                // A component with no parents ends a path, so every stored path ends at a root; a
                // start component without parents yields an empty collection.
                if (e.ParentComponents.Count == 0) paths.Add(path);
                else foreach (var parent in e.ParentComponents.Values) Collect(parent, path);
            }
            // The start component itself is not part of any path; each path begins with a direct
            // parent.
            foreach (var parent in composable.ParentComponents.Values)
                Collect(parent, Array.Empty<IComposable>());
            return paths;
        }

        /// <summary>
        /// <para>Finds all elements in the composable architecture that are of the type given in "T" and have the input composable in their parent
        /// hierarchy</para>
        /// <para>It can be used to find a specific type of device that are controlling a compound, or find spectrometers among a device list,... </para>
        /// </summary>
        /// <typeparam name="T">Type of the elements that are to be found</typeparam>
        /// <param name="composable">Input composable to search for</param>
        public static IEnumerable<T> FindParentComponentsOfTypeRecursive<T>(this IComposable composable) where T : class
        {
            // The start component is yielded too if it is of type T, and a component reachable
            // through several parents is yielded once per route.
            if (composable is T elementToFind)
            {
                yield return elementToFind;
            }

            foreach (var parent in composable.ParentComponents.Values)
            {
                foreach (var element2Find in FindParentComponentsOfTypeRecursive<T>(parent))
                {
                    yield return element2Find;
                }
            }
        }

        /// <summary>
        /// <para>Finds the root component or all parents components in the parent structure of the elements that are of the specified type.</para>
        /// <para>This can be usefull to find out up to where we can go in a device parent structure. E.g. if we search for a "Device" as root/ending point... </para>
        /// </summary>
        /// <param name="composable">Base composable that's parents are to be searched.</param>
        /// <param name="parents">Collection of parents that is to be filled by the method.</param>
        /// <remarks>
        /// If any of the parents is composed of more subcomposables then any of them could be of type T,
        /// then only this found composable will be added to the composable structure. If none of those subcomposables
        /// are found this subcomposable will be added to the structure.
        /// For example:
        /// <br/>Root
        /// <br/>|- Unknown Composables
        /// <br/>|- Unknown Composables
        /// <br/>|- Found T
        /// <br/>|- Unknown Composables
        /// <br/>|- Not Found
        /// <br/>|- Not Found
        /// <br/>|- Not Found
        /// <br/>
        /// <br/>Would have the result:
        /// <br/>Root
        /// <br/>|- T_'s Parent
        /// <br/>|- Not Found          
        /// </remarks>
        public static void FindRootOrParentOfType<T>(this IComposable composable, List<IComposable> parents) where T : IComposable
        {
            // Stops climbing at the first component of type T on each branch; duplicates reached
            // through different branches are added only once.
            if(composable is T)
            {
                if (parents.Contains(composable)) return;
                parents.Add(composable);
            }
            else if(composable.ParentComponents.Values.Count == 0)
            {
                if (parents.Contains(composable)) return;
                parents.Add(composable);
            }
            else
            {
                foreach (var parent in composable.ParentComponents.Values)
                {
                    FindRootOrParentOfType<T>(parent, parents);
                }
            }
            
        }

        /// <summary>
        /// Searches all child elements recursively (depth first) that match the specific search criteria.
        /// </summary>
        /// <typeparam name="T">Type of the Composable Component to search</typeparam>
        /// <param name="composable">The start component of the search</param>
        /// <returns>All children that fulfil the search criteria</returns>
        public static IEnumerable<T> FindChildComponentsOfTypeRecursive<T>(this IComposable composable) where T : class
        {
            if (composable is T searchedElement)
            {
                yield return searchedElement;
            }

            foreach (var child in composable.GetChildComponents())
            {
                foreach (var element2Find in FindChildComponentsOfTypeRecursive<T>(child))
                {
                    yield return element2Find;
                }
            }
        }

        /// <summary>
        /// Searches all child elements recursively (depth first) that match the type
        /// Will remove all these matches from all possible parents!
        /// </summary>
        /// <typeparam name="T">Type of the Composable Component to search</typeparam>
        /// <param name="composable">The start component of the search</param>
        public static void RemoveChildComponentsOfTypeRecursive<T>(this IComposable composable) where T : IComposable
        {
            // Copies the children first because removing links while enumerating the live
            // collection would change it.
            foreach (var child in composable.GetChildComponents().ToList())
            {
                if(child is T)
                {
                    // A matching child is unlinked here and its own subtree is not searched.
                    composable.RemoveLink(child);
                }
                else
                {
                    child.RemoveChildComponentsOfTypeRecursive<T>();
                }
            }
        }

        /// <summary>
        /// Searches all parent elements for type TType where the id matches one of the ids provided.
        /// Might be expensive!
        /// </summary>
        public static void FindParents<TType>(this IComposable composable, Guid[] availableParentIDs, List<TType> foundParents) where TType : class, IComposable
        {
            // Parents are visited before the component itself, so results are ordered from the
            // roots downward.
            foreach (var parent in composable.ParentComponents.Values)
            {
                parent.FindParents(availableParentIDs, foundParents);
            }
            if (!availableParentIDs.Contains(composable.UniqueID)) return;
            if (composable is not TType castParent) return;
            // Skips a parent already added, since it can be reached through more than one child
            // path.
            if (foundParents.Contains(castParent)) return;
            foundParents.Add(castParent);
        }

        /// <summary>
        /// Checks if the composable has a device as a parent
        /// </summary>
        public static bool HasDeviceAsParent(this IComposable composable)
        {
            // Returns false for null input instead of throwing; only direct parents are checked.
            if (composable == null || composable.ParentComponents == null)
                return false;

            return composable.ParentComponents.Any(parent => parent.Value is CALREFEN.Driver.IDevice);
        }

        /// <summary>
        /// Calls <see cref="ComposableBase.GetConnectedParentObjectsOfType{Type2Find, Type4Abort}(IComposable,List{Type2Find})"/> for a more convenient
        /// method call with a return type instead of parameter type
        /// </summary>
        /// <typeparam name="Type2Find">Type of the element to find (e.g input or output chanel)</typeparam>
        /// <typeparam name="Type4Abort">Type of the elements to abort the search (e.g. device)</typeparam>
        /// <returns>A list with all found elements</returns>
        public static List<Type2Find> GetAllConnectedParentObjectsOfType<Type2Find, Type4Abort>(this IComposable toCheck)
            where Type2Find : class
            where Type4Abort : class
        {
            var found = new List<Type2Find>();
            ComposableBase.GetConnectedParentObjectsOfType<Type2Find, Type4Abort>(toCheck, found);
            return found;
        }

        /// <summary>
        /// Gets all Child objects recursively that are of type <typeparamref name="Type2Find"/>.
        /// </summary>
        /// <typeparam name="Type2Find">Type of the element to find (e.g input or output chanel)</typeparam>
        /// <typeparam name="Type4Abort">Type of the elements to abort the search (e.g. device)</typeparam>
        /// <returns>A list with all found elements</returns>
        public static List<Type2Find> GetAllConnectedChildObjectsOfType<Type2Find, Type4Abort>(this IComposable toCheck)
            where Type2Find : class
            where Type4Abort : class
        {
            var found = new List<Type2Find>();
            ComposableBase.GetConnectedChildObjectsOfType<Type2Find, Type4Abort>(toCheck, found);
            return found;
        }
    }
}
