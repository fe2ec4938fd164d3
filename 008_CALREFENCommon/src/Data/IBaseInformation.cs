namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Marks the information objects (head, lamp, module, spectrum) that a spectrum's information
    /// is made of.
    /// </summary>
    public interface IBaseInformation
    {
    }
}
