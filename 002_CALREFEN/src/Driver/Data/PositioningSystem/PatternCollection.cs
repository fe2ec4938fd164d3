namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// List of <see cref="Pattern"/>s
    /// </summary>
    public class PatternCollection : ObservableCollection<Pattern>
    {
        /// <summary>
        /// Creates an instance of <see cref="PatternCollection"/>
        /// </summary>
        public PatternCollection()
        {

        }

        /// <summary>
        /// Gets or sets the group name of this move sequence collection.
        /// </summary>
        public string GroupName { get; set; }
    }
}
