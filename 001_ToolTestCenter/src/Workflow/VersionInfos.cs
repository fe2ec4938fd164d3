/*
 * Holds the detected spec version, firmware version, electronic revision and product revision;
 * each stays null until set.
 */
namespace Tool.TestCenter.Workflow
{
    public class VersionInfos
    {
        public int? DetectedTestSpecVersion { get; set; }
        public uint? FirmwareVersion { get; set; }
        public uint? ElectronicRevision { get; set; }
        public string ProductRevision { get; set; }

        /// <summary>
        /// Leaves DetectedTestSpecVersion as it is; only the other three values are cleared.
        /// </summary>
        public void Reset()
        {
            FirmwareVersion = null;
            ElectronicRevision = null;
            ProductRevision = null;
        }
    }
}
