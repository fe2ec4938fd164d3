/*
 * A compensation flag counts as module specific when its numeric value is below
 * ModuleSpecificMask.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Common.Constants
{
    public static class ModuleCompensationFlagsExtension
    {
        public static bool IsModuleSpecific(this ModuleCompensationFlags flag)
        {
            return (uint) flag < (uint) ModuleCompensationFlags.ModuleSpecificMask;
        }
    }
}
