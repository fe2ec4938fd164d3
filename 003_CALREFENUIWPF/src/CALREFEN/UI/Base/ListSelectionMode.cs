namespace CALREFEN.UI.Base
{
    /// <summary>
    /// How many items of a list may be selected: Single selects one at a time, Multiple and Toggle
    /// let each item be selected on its own.
    /// </summary>
    public enum ListSelectionMode
    {
        Single,
        Multiple,
        Toggle
    }
}
