/*
 * Trace source name strings for the positioning components; they are static fields, not constants,
 * so they can be reassigned at run time.
 */
namespace CALREFEN.Driver.Data.Positioning.Constants
{
    public class TraceSources
    {
        public static string PosTS = "CalraLin.Positioning.Service";

        public static string PosC = "CalraLin.Positioning.Client";

        public static string PosMerger = "CalraLin.Positioning.ResultMerger";

        public static string PosServiceMock = "CalraLin.Positioning.Service.PositioningServiceMock";
    }
}
