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
    }
}
