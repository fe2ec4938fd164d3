/*
 * None is 0. Band, SigmaBand and Lines are all 1.
 */
namespace CALREFEN.Toolkit.Product
{
    public enum TrendSigmaDisplayMode
    {
        None,
        Band,
        SigmaBand = Band,
        Lines = Band
    }
}
