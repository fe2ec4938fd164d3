namespace CALREFEN.IO.COM
{
    /// <summary>
    ///     The linking mode of 2 MMS acquisition modules.
    /// </summary>
    public enum LinkMode
    {
        /// <summary>
        /// Zero is Linked, so an unset LinkMode value means Linked.
        /// </summary>
        Linked,
        Output1,
        Output2
    }
}
