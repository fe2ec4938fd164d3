namespace CALREFEN.Composables
{
    /// <summary>
    /// Marks a property as a link to subcomponents of one kind; the limits are checked when the
    /// attribute is constructed, so a bad min/max pair fails when the attribute is read by
    /// reflection. The shorter constructors default to no type filter, a minimum of 0 and a maximum
    /// of int.MaxValue.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class ComposableLinkAttribute : System.Attribute, IComposableLinkDescription
    {
        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind) : this(kind, 0)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="sortOrder">Position of the linked component among the same type in the list of other components.
        /// May be used further for conversion, verification and initialization chain distribution.</param>
        public ComposableLinkAttribute(ComposableKind kind, int sortOrder) : this(kind, sortOrder, 0, int.MaxValue)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="sortOrder">Position of the linked component among the same type in the list of other components.
        /// May be used further for conversion, verification and initialization chain distribution.</param>
        /// <param name="targetMaxLinkCount">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, int sortOrder, int targetMaxLinkCount) : this(kind, sortOrder, 0, targetMaxLinkCount)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="sortOrder">Position of the linked component among the same type in the list of other components.
        /// May be used further for conversion, verification and initialization chain distribution.</param>
        /// <param name="targetMinLinkCount">Minimum count of the composable component to be created and linked.</param>
        /// <param name="targetMaxLinkCount">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, int sortOrder, int targetMinLinkCount, int targetMaxLinkCount) : this(kind, (string[])null, sortOrder, targetMinLinkCount, targetMaxLinkCount)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="targetComposableTypeFilter">Name of the one compatible profile type the component can be linked to.</param>
        public ComposableLinkAttribute(ComposableKind kind, string targetComposableTypeFilter) : this(kind, new[] { targetComposableTypeFilter })
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="targetComposableTypeFilter">Name of the one compatible profile type the component can be linked to.</param>
        /// <param name="sortOrder">Position of the linked component among the same type in the list of other components.</param>
        /// <param name="minimumItemCount">Minimum count of the composable component to be created and linked.</param>
        /// <param name="maximumItemCount">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, string targetComposableTypeFilter, int sortOrder, int minimumItemCount, int maximumItemCount)
            : this(kind, new[] { targetComposableTypeFilter }, sortOrder, minimumItemCount, maximumItemCount)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="targetComposableTypesFilter">Array of names specifying the concrete compatible profile types the component can be linked to.</param>
        /// <param name="minChildren">Minimum count of the composable component to be created and linked.</param>
        /// <param name="maxChildren">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, string[] targetComposableTypesFilter, int minChildren = 0, int maxChildren = int.MaxValue)
            : this(kind, targetComposableTypesFilter, 0, minChildren, maxChildren)
        { }

        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="targetComposableTypesFilter">Array of names specifying the concrete compatible profile types the component can be linked to.</param>
        /// <param name="linkChanging">Whether the user may change the linked components; nothing here reads it.</param>
        /// <param name="minimumItemCount">Minimum count of the composable component to be created and linked.</param>
        /// <param name="maximumItemCount">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, string[] targetComposableTypesFilter, ComposableLinkChanging linkChanging, int minimumItemCount, int maximumItemCount)
            : this(kind, targetComposableTypesFilter, 0, minimumItemCount, maximumItemCount)
        { }

        /// <summary>
        /// Main constructor for the composable link attribute
        /// </summary>
        /// <param name="kind">Kind of the composable component to be created and linked.</param>
        /// <param name="targetComposableTypesFilter">Array of names specifying the concrete compatible profile types the component can be linked to.</param>
        /// <param name="sortOrder">Position of the linked component among the same type in the list of other components.
        /// May be used further for conversion, verification and initialization chain distribution.</param>
        /// <param name="minimumItemCount">Minimum count of the composable component to be created and linked.</param>
        /// <param name="maximumItemCount">Maximum count of the composable component to be created and linked.</param>
        public ComposableLinkAttribute(ComposableKind kind, string[] targetComposableTypesFilter, int sortOrder, int minimumItemCount, int maximumItemCount)
        {
            // Verification runs before any field is assigned, so an invalid count pair never
            // yields a partly built attribute.
            ComposableLink.Verify(minimumItemCount, maximumItemCount);
            Kind = kind;
            // A null filter is stored as given, and readers must treat null as "no name filter".
            CompatibleNames = targetComposableTypesFilter;
            MinimumItemCount = minimumItemCount;
            MaximumItemCount = maximumItemCount;
            SortOrder = sortOrder;
        }

        /// <inheritdoc />
        public ComposableKind Kind { get; }

        /// <inheritdoc /> 
        public string[] CompatibleNames { get; }

        /// <inheritdoc /> 
        public int MinimumItemCount { get; }

        /// <inheritdoc /> 
        public int MaximumItemCount { get; }

        /// <inheritdoc />
        public int SortOrder { get; }

    }
}
