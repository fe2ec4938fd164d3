namespace CALREFEN.UI.Base
{
    /// <summary>
    /// How a tree expands its items: None leaves expansion to the user, Single keeps one sibling
    /// expanded at a time, AllExpanded expands every item, RevealSelectedItem expands the parents of
    /// the selected item, ToplevelNotifiable leaves expansion to the user like None.
    /// </summary>
    public enum TreeExpansionMode
    {
        None,
        Single,
        AllExpanded,
        RevealSelectedItem,
        ToplevelNotifiable
    }
}
