namespace EvraFen.Package
{
    /// <summary>
    /// The TestCenter names EvraFen.Package in a using directive (TcTest_HL3000_08_11_Serialnumber) but calls nothing in it;
    /// this empty type lets that namespace exist.
    /// </summary>
    internal static class PackageNamespace
    {
    }
}
