/*
 * Metadata key strings for aspect data, kept as internal static fields on an abstract class that
 * extends the shared metadata constants base.
 */
namespace CALREFEN.Common.Constants {
    abstract class AspectMetaDataConstants : CALREFEN.Common.Data.MetaDataConstantsBase {
        internal static string MachineId = "MACHINE_ID";
        internal static string MeasParPath = "MESS_PAR_PATH";
        internal static string UserId = "USER_ID";
        internal static string SubFormat = "SUBFORMAT";
        internal static string ZData = "ZDATA";
    }
};
