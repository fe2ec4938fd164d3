namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    /// <summary>
    /// Item that can be found by tag or text search and hidden when a filter does not match it.
    /// </summary>
    public interface ITaggedItem
    {
        /// <summary>
        /// A more readable / less processed form of the taggable text.
        /// </summary>
        string[] SearchableText { get; }
        /// <summary>
        /// Tags to match against, as opposed to the readable SearchableText.
        /// </summary>
        string[] Tags { get; }

        /// <summary>
        /// Bigger numbers are more important.
        /// </summary>
        int Importance { get; }

        /// <summary>
        /// Used to filter a view container.
        /// </summary>
        bool IsVisible { get; set; }
    }
}
