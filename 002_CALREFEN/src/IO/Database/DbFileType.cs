namespace CALREFEN.IO.Database
{
    public enum DbFileType : int
    {
        Rows = 0,
        Log = 1,
        Unknown = 2
    }
}
