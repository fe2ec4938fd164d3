/*
 * Holds one replaceable, process-wide settings object whose single flag defaults to false.
 */
namespace CALREFEN
{
    public class CalrefenTestContext
    {
        public static CalrefenTestContext Instance { get; set; } = new CalrefenTestContext();

        public bool FailFindZeroIncrement { get; set; } = false;
    }
}
