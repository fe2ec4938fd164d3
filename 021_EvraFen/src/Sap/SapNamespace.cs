namespace EvraFen.Sap
{
    /// <summary>
    /// The TestCenter names EvraFen.Sap in a using directive (GeneralDataContext) but calls nothing in it;
    /// this empty type lets that namespace exist.
    /// </summary>
    internal static class SapNamespace
    {
    }
}
