namespace CALREFEN.Composables
{
    /// <summary>
    /// A typed link from one composable to its targets.
    /// </summary>
    public interface IComposableLink : IComposableLinkDescription
    {
        IComposable Composable { get; }
        IComposableCollection<IComposable> GetLinkedComposables();
        bool CanAddLink();
        /// <summary>
        /// ignoreTypeFilter lets a target be linked that does not match Kind or CompatibleNames.
        /// </summary>
        void AddLink(IComposable target, bool ignoreTypeFilter);
        void RemoveLink(IComposable target);
        bool Contains(IComposable target);
        void MoveLinkUp(IComposable target);
        void MoveLinkDown(IComposable target);
        /// <summary>
        /// Checks if the link itself is ok with all links. Does not check the complete chain.
        /// </summary>
        void Check();
    }
}
