/*
 * Reflection helpers that turn attributes on composable classes into types, links and actions, and
 * that edit the parent/child graph. Links come from ComposableLinkAttribute on public properties,
 * and each link is looked up by the child's ComposableKind, with a link of kind Unknown acting as
 * a catch-all. Adding and removing links also keeps each child's ParentComponents dictionary in
 * step, which GetRootComposable and recursive removal rely on. The property helpers match
 * PropertyAttribute entries by name and convert or copy values between composables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALREFEN.Composables.Action;

namespace CALREFEN.Composables
{
    public static class ComposableReflector
    {
        public static IComposableType GetComposableType<TType>()
        {
            return GetComposableType(typeof(TType));
        }

        public static IComposableType GetComposableType(Type type)
        {
            // Inherited attributes are not considered, so only the class's own
            // ComposableTypeAttribute counts.
            var attributes = type.GetCustomAttributes(typeof(ComposableTypeAttribute), false);

            if (attributes.Length == 0)
            {
                return null;
            }

            // With several attributes, only the first in the returned array is used.
            var mostCompleteAttribute = attributes[0] as ComposableTypeAttribute;
            if (mostCompleteAttribute == null)
            {
                return null;
            }

            return new ComposableType(mostCompleteAttribute, type);
        }

        public static List<IComposableLink> GetComposableLinks(IComposable composable)
        {
            if (composable == null)
            {
                throw new ArgumentNullException("composable");
            }

            var links = new List<IComposableLink>();

            // GetMembers with no binding flags returns public members only, so non-public link
            // properties are ignored.
            foreach (MemberInfo memberInfo in composable.GetType().GetMembers())
            {
                var propertyInfo = memberInfo as PropertyInfo;
                if (propertyInfo == null)
                {
                    continue;
                }

                foreach (object attribute in propertyInfo.GetCustomAttributes(typeof(ComposableLinkAttribute), true))
                {
                    var composableLink = attribute as ComposableLinkAttribute;
                    if (composableLink != null)
                    {
                        // Each new ComposableLink overwrites its property with an empty
                        // collection, so calling this discards children already held in link
                        // properties.
                        links.Add(new ComposableLink(composable, composableLink, propertyInfo));
                    }
                }
            }

            // Pairwise check over all links. AddLink uses the first link whose kind matches, so
            // any two links of the same kind throw here.
            foreach (var link in links)
            {
                foreach (var otherlink in links)
                {
                    if (link != otherlink)
                    {
                        if (link.Kind.Equals(otherlink.Kind))
                        {
                            throw new ComposableException(string.Format("Duplicate link definition '{0}'", link.Kind));
                        }
                    }
                }
            }

            return links;
        }

        public static bool SetComposableProperty(IComposable composable, string name, object value)
        {
            // Null or empty names throw; a null value never matches, and the method then returns
            // false.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var propertyFound = false;

            // Every attribute is examined, so if several share the name case-insensitively, each
            // one is set.
            foreach (PropertyAttribute attribute in composable.ComposableProperties)
            {
                // Names are compared case-insensitively via ToLower, and only writable attributes
                // with a non-null value qualify.
                if (attribute.Name.ToLower().Equals(name.ToLower()) && attribute.CanWrite && value != null)
                {
                    Type attributeType = attribute.PropertyType;
                    Type valueType = value.GetType();

                    bool attributeIsEnum = attributeType.IsEnum;
                    bool valueIsEnum = valueType.IsEnum;
                    // The value passes straight through when the types match exactly, when the
                    // property is Nullable<T> of the value's type, or when both are enums; for
                    // example, int 5 goes into an int? property unchanged.
                    if (attributeType != valueType && Nullable.GetUnderlyingType(attributeType) != valueType && !(attributeIsEnum && valueIsEnum))
                    {
                        // Enum properties also take a raw Int32 or UInt32 as-is. These empty
                        // branches skip the conversion block and fall through to the direct
                        // SetValue below.
                        if (attributeIsEnum && value is Int32)
                        {
                            // Enums are sometime stored as Int32 in configuration database
                        }
                        else if (attributeIsEnum && value is UInt32)
                        {
                            // Enums are sometime stored as UInt32 in configuration database
                        }
                        else
                        {
                            // With a conversion map, only its two-element [input, output] pairs
                            // apply. The output of each pair whose input has the same runtime type
                            // and is equal to the value is set. An unmatched value leaves the
                            // property unchanged, and the Int32/UInt32 conversions below are not
                            // tried.
                            if (attribute.ConversionMap != null)
                            {
                                foreach (var object2object in attribute.ConversionMap.OfType<object[]>().Where(e => e.Length == 2))
                                {
                                    var inputValue = object2object[0];
                                    var outputValue = object2object[1];
                                    if (inputValue.GetType() == valueType && inputValue.Equals(value))
                                    {
                                        attribute.SetValue(outputValue);
                                        propertyFound = true;
                                    }
                                }
                            }
                            else if (attributeType == typeof(Int32) && valueType == typeof(UInt32) && value is UInt32)
                            {
                                // go for dword range of int
                                UInt32 val = (UInt32)value;
                                // UInt32 into Int32 succeeds only within Int32 range: 42u becomes
                                // 42, while 3000000000u leaves the property unset.
                                if (val <= Int32.MaxValue)
                                {
                                    attribute.SetValue((Int32)val);
                                    propertyFound = true;
                                    continue;
                                }
                            }
                            else if (attributeType == typeof(UInt32) && valueType == typeof(Int32) && value is Int32)
                            {
                                // go for dword range of uint
                                Int32 val = (Int32)value;
                                // Int32 into UInt32 succeeds only for non-negative values: 7
                                // becomes 7u, while -1 leaves the property unset.
                                if (val >= 0)
                                {
                                    attribute.SetValue((UInt32)val);
                                    propertyFound = true;
                                }
                            }

                            if (propertyFound)
                            {
                                continue;
                            }

                            // Any other type mismatch skips this attribute without setting it.
                            continue;
                        }
                    }

                    attribute.SetValue(value);
                    propertyFound = true;
                }
            }

            // True when at least one matching attribute received a value.
            return propertyFound;
        }

        public static void CheckComposableProperties(IComposable composable)
        {
            foreach (PropertyAttribute attribute in composable.ComposableProperties)
            {
                // Every property must be readable; writability is required only for properties not
                // marked read-only.
                if (!attribute.CanRead)
                {
                    throw new ComposableException(string.Format("Composable property '{0}' must be able to read", attribute.Name));
                }

                if (!attribute.IsReadonly && !attribute.CanWrite)
                {
                    throw new ComposableException(string.Format("Composable property '{0}' must be able to write", attribute.Name));
                }
            }
        }

        public static void CheckComposableLinks(IComposable composable)
        {
            foreach (IComposableLink link in composable.ComposableLinks)
            {
                link.Check();
            }
        }

        public static IComposableLink GetComposableLink(IComposable parent, IComposable child)
        {
            // Returns the first link whose kind equals the child's kind. The Unknown catch-all is
            // not considered, so the move helpers return false for children held only there.
            return parent.ComposableLinks.FirstOrDefault(l => l.Kind.Equals(child.ComposableKind));
        }

        public static void AddLink(IComposable parent, IComposable child, bool ignoreTypeFilter)
        {
            var composableLinkFound = false;

            foreach (var link in parent.ComposableLinks)
            {
                // Only the first link of the child's kind is tried, and ignoreTypeFilter is passed
                // on to its name filter.
                if (link.Kind.Equals(child.ComposableKind))
                {
                    link.AddLink(child, ignoreTypeFilter);
                    composableLinkFound = true;
                    break;
                }
            }

            if (!composableLinkFound)
            {
                var unknownLink = parent.ComposableLinks.FirstOrDefault(x => x.Kind == ComposableKind.Unknown);
                if (unknownLink != null)
                {
                    // The catch-all link takes the child with the name filter ignored; with no
                    // catch-all, the kind is rejected.
                    unknownLink.AddLink(child, true);
                }
                else
                {
                    throw new ComposableException(string.Format("Can not add link of kind '{0}' on composable '{1}'.", child.ComposableKind, parent.Name));
                }
            }

            // The parent is registered once per UniqueID, so adding the same child to one parent
            // twice leaves a single entry.
            if (!child.ParentComponents.ContainsKey(parent.UniqueID))
            {
                child.ParentComponents.Add(parent.UniqueID, parent);
            }
        }

        public static void RemoveLink(IComposable parent, IComposable child, bool recursive)
        {
            var composableLinkFound = false;

            foreach (var link in parent.ComposableLinks)
            {
                if (link.Kind.Equals(child.ComposableKind))
                {
                    // Removing a child that is not in the matching link does nothing but still
                    // counts as found, so no exception is raised. Only the catch-all path requires
                    // the child to be present.
                    link.RemoveLink(child);
                    composableLinkFound = true;
                    break;
                }
            }

            if (!composableLinkFound)
            {
                var unknownLink = parent.ComposableLinks.FirstOrDefault(x => x.Kind == ComposableKind.Unknown);
                if (unknownLink == null || !unknownLink.Contains(child))
                {
                    throw new ComposableException(string.Format("Can not remove link from composable '{0}'.", parent.Name));
                }

                unknownLink.RemoveLink(child);
            }

            // remove child for parent dictionary
            if (child.ParentComponents.ContainsKey(parent.UniqueID))
            {
                child.ParentComponents.Remove(parent.UniqueID);
            }

            // unlink the children of a child that became an orphan
            if (!recursive || child.ParentComponents.Count > 0)
            {
                return;
            }

            // With recursive removal, a child left with no parents detaches its own children in
            // turn. A grandchild still held by another parent keeps that parent, and the cascade
            // stops there.
            foreach (var grandchild in child.GetChildComponents())
            {
                RemoveLink(child, grandchild, true);
            }
        }

        public static bool CanMoveLinkUp(IComposable parent, IComposable child)
        {
            var composableCollection = GetComposableCollection(parent, child);
            if (composableCollection == null)
            {
                return false;
            }

            // A child that is not found already returned false above, so index 0 here means it is
            // already first.
            return composableCollection.IndexOf(child) != 0;
        }

        public static bool CanMoveLinkDown(IComposable parent, IComposable child)
        {
            var composableCollection = GetComposableCollection(parent, child);
            if (composableCollection == null)
            {
                return false;
            }

            // Example: in [A, B, C], B can move down because 1 ≠ 2, but C cannot.
            return composableCollection.IndexOf(child) != (composableCollection.Count - 1);
        }

        public static void MoveLinkUp(IComposable parent, IComposable child)
        {
            if (!CanMoveLinkUp(parent, child))
            {
                return;
            }

            // Looks up the link again by kind; the preceding check guarantees it exists and holds
            // the child.
            GetComposableLink(parent, child).MoveLinkUp(child);
        }

        public static void MoveLinkDown(IComposable parent, IComposable child)
        {
            if (!CanMoveLinkDown(parent, child))
            {
                return;
            }

            GetComposableLink(parent, child).MoveLinkDown(child);
        }

        /// <summary>
        /// Returns the link's items only when the child is among them. GetLinkedComposables returns
        /// a copy, so index reads here do not affect the link.
        /// </summary>
        private static IComposableCollection<IComposable> GetComposableCollection(IComposable parent, IComposable child)
        {
            var link = GetComposableLink(parent, child);
            if (link == null)
            {
                return null;
            }

            var collection = link.GetLinkedComposables();
            return !collection.Contains(child) ? null : collection;
        }

        /// <summary>
        /// Swaps one child for another at the same position, provided the old child is found.
        /// Example: replacing B with D in [A, B, C] gives oldIndex 1; removal leaves [A, C], adding
        /// appends to give [A, C, D], newIndex is 2, and one MoveLinkUp gives [A, D, C].
        /// </summary>
        public static void ReplaceLink(IComposable composable, IComposable oldComposable, IComposable newComposable)
        {
            var oldIndex = GetPosition(composable, oldComposable);
            if (oldIndex < 0)
            {
                return;
            }

            composable.RemoveLink(oldComposable);

            // The child is added with the name filter active, so an incompatible replacement
            // throws.
            composable.AddLink(newComposable, false);

            var newIndex = GetPosition(composable, newComposable);

            var index = newIndex - oldIndex;
            for (var step = 0; step < index; ++step)
            {
                composable.MoveLinkUp(newComposable);
            }
        }

        /// <summary>
        /// Returns -1 when the parent has no link of the child's kind, or when that link does not
        /// hold the child.
        /// </summary>
        private static int GetPosition(IComposable parent, IComposable child)
        {
            var composableCollection = GetComposableCollection(parent, child);
            if (composableCollection == null)
            {
                return -1;
            }

            return composableCollection.IndexOf(child);
        }

        /// <summary>
        /// Copies values between properties with the same case-sensitive name and the same property
        /// type where the target is writable. It then links the input's children, or their
        /// replacements, under the target.
        /// </summary>
        public static void ApplyConfigurationFromComposable(IComposable composable, IComposable inputComposable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            foreach (PropertyAttribute inputAttribute in inputComposable.ComposableProperties)
            {
                foreach (PropertyAttribute attribute in composable.ComposableProperties)
                {
                    if (attribute.Name.Equals(inputAttribute.Name)
                        && attribute.PropertyType == inputAttribute.PropertyType
                        && attribute.PropertyInfo.CanWrite)
                    {
                        attribute.SetValue(inputAttribute.GetValue());
                    }
                }
            }

            CopyChildren(composable, inputComposable, childReplacements);
        }

        /// <summary>
        /// Children are added only while the target accepts them; any others are skipped.
        /// </summary>
        private static void CopyChildren(IComposable composable, IComposable inputComposable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            IComposableCollection<IComposable> inputComposables = inputComposable.GetChildComponents();

            try
            {
                foreach (IComposable input in inputComposables)
                {
                    IComposable replacement = null;
                    // A null map or a missing entry leaves the replacement null, so the original
                    // child is used.
                    childReplacements?.TryGetValue(input, out replacement);

                    IComposable c = replacement != null ? replacement : input;

                    if (composable.CanAddLink(c))
                    {
                        composable.AddLink(c, false);
                    }
                }
            }
            catch(Exception)
            {
                // cleanup
                foreach (IComposable child in inputComposables)
                {
                    // On failure, each original child is relinked to the input if it is no longer
                    // there, and any ParentComponents entry pointing at the target is dropped. The
                    // exception is then rethrown.
                    if (!inputComposable.GetChildComponents().Contains(child))
                    {
                        inputComposable.AddLink(child, false);
                    }

                    if (child.ParentComponents.ContainsKey(composable.UniqueID) && ReferenceEquals(child.ParentComponents[composable.UniqueID], composable))
                    {
                        child.ParentComponents.Remove(composable.UniqueID);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Merges input children into the target. A child, or its replacement, that is already
        /// present is skipped; one whose original is present takes its place via ReplaceLink; any
        /// other is appended. childReplacements must not be null here, unlike in
        /// ApplyConfigurationFromComposable.
        /// </summary>
        public static void ReplaceChildren(IComposable composable, IComposable inputComposable, Dictionary<IComposable, IComposable> childReplacements)
        {
            IComposableCollection<IComposable> inputComposables = inputComposable.GetChildComponents();
            IComposableCollection<IComposable> targetComposables = composable.GetChildComponents();

            foreach (IComposable input in inputComposables)
            {
                IComposable replacement;
                childReplacements.TryGetValue(input, out replacement);

                IComposable c = replacement != null ? replacement : input;
                if (!targetComposables.Contains(c))
                {
                    if (targetComposables.Contains(input))
                    {
                        composable.ReplaceLink(input, c);
                    }
                    else
                    {
                        composable.AddLink(c, false);
                    }
                }
            }
        }

        /// <summary>
        /// Climbs through the first ParentComponents entry of each composable until it reaches one
        /// with no parent. On an empty dictionary, FirstOrDefault returns a default pair whose
        /// Value is null, which ends the loop.
        /// </summary>
        public static IComposable GetRootComposable(IComposable composable)
        {
            if (composable == null)
            {
                throw new ArgumentNullException("composable");
            }

            IComposable rootComposable = null;

            IComposable parentComposable = composable;
            while (parentComposable != null)
            {
                rootComposable = parentComposable;
                // With several parents, only the first in dictionary enumeration order is
                // followed.
                parentComposable = parentComposable.ParentComponents.FirstOrDefault().Value;
            }

            return rootComposable;
        }

        public static List<IComposableAction> GetComposableActions(IComposable composable)
        {
            if (composable == null)
            {
                throw new ArgumentNullException("composable");
            }

            var actions = new List<IComposableAction>();

            // Each public method carrying ComposableActionAttribute, with inherited declarations
            // included, becomes one action.
            foreach (MethodInfo memberInfo in composable.GetType().GetMethods())
            {
                var propertyInfo = memberInfo as MethodInfo;
                if (propertyInfo == null)
                {
                    continue;
                }

                foreach (object attribute in propertyInfo.GetCustomAttributes(typeof(ComposableActionAttribute), true))
                {
                    var composableAction = attribute as ComposableActionAttribute;
                    if (composableAction != null)
                    {
                        actions.Add(new ComposableAction(composable, composableAction, propertyInfo));
                    }
                }
            }

            // Action names must be unique; any two actions with equal names throw.
            foreach (var action in actions)
            {
                foreach (var otheraction in actions)
                {
                    if (action != otheraction)
                    {
                        if (action.Name.Equals(otheraction.Name))
                        {
                            throw new ComposableException(string.Format("Duplicate composable action definition '{0}'", action.Name));
                        }
                    }
                }
            }

            return actions;
        }
    }
}
