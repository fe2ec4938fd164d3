namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Members carry no Description attributes.
    /// </summary>
    public enum ViewItemOptionOnChange
    {
        Display,
        GetData,
        GetAndUpdateDetails,
        None,
        /// <summary>The shown results change: the item registers again and fetches anew.</summary>
        RequiresResultRefresh,

        // The result view items name these modes so.
        UpdateDisplay = Display,
        GetAndUpdateData = GetData,
    }
}
