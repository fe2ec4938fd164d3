namespace Tool.CenServiceTool.ViewModels
{
    /// <summary>
    /// Represents a category item.
    /// </summary>
    public class CommandCategoryViewModel : CommandViewModelBase
    {
        /// <summary>
        /// A category node only groups commands; its caption is the category name shared by its
        /// children.
        /// </summary>
        public CommandCategoryViewModel(string caption)
        {
            Caption = caption;
        }
    } 
}
