/*
 * Spectral file formats, numbered implicitly from CSV as 0 to SerialAspect as 5.
 */
namespace CALREFEN.IO
{
    public enum SpectralFileType
    {
        CSV,
        Aspect,
        GRAMS,
        GAML,
        XML,
        SerialAspect
    }
}
