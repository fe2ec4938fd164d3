using CALREFEN.Common.Data;

namespace CALREFEN.Common.Constants
{
    internal abstract class AspectMetaDataConstants : MetaDataConstantsBase
    {
        protected AspectMetaDataConstants() // avoid instances but allow inheritance
        {
        }

        //NEW keyWords allow settings in <settingName>-tags for CALREFEN
        internal static string MeasParPath = "MESS_PAR_PATH";
        /// <summary>
        /// Setting keywords are read as text, so changing a value breaks existing settings.
        /// </summary>
        internal static string UserId = "USER_ID";
        internal static string MachineId = "MACHINE_ID";
    }
}
