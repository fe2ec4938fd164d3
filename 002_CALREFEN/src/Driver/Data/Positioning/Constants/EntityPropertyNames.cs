/*
 * Shared string keys naming entity properties; they are static fields rather than constants, so
 * their values can be reassigned at run time.
 */
namespace CALREFEN.Driver.Data.Positioning.Constants
{
    public class EntityPropertyNames
    {
        public static string OPCServerName = "OPCServerName";

        public static string PLCIPAddress = "ipAddress";

        public static string Simulation = "Simulation";

        public static string LineSpeed = "LineSpeed";

        public static string MeasurementDuration = "MeasurementDuration";
    }
}
