/*
 * Holds the compile-time constant extension string named Path.
 */
namespace CALREFEN.Driver.Data.Positioning.Constants
{
    public class FileExtensions
    {
        public const string Path = ".path";
    }
}
