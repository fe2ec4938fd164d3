/*
 * Holds invalid, warning and error flags in three arrays of Resolution (50) entries each; the
 * setters accept arrays of any length.
 */
namespace CALREFEN.Toolkit.ResultView
{
    public class LimitViolations
    {
        public const int Resolution = 50;

        public bool[] Invalids { get; set; }

        public bool[] Warnings { get; set; }

        public bool[] Errors { get; set; }

        public LimitViolations()
        {
            this.Invalids = new bool[Resolution];
            this.Warnings = new bool[Resolution];
            this.Errors = new bool[Resolution];
        }
    }
}
