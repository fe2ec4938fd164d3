using System;

namespace Tool.TestCenter.Authentication
{
    /// <summary>
    /// This class defines LabApp user actions.
    /// </summary>
    internal static class TestCenterUserActions
    {
        #region Public

        // URI definitions

        /// <summary>
        /// Acknowledge event action.
        /// </summary>
        internal const String AcknowledgeEvent = "auth://TestCenter/AcknowledgeEvent";

        /// <summary>
        /// Action to open the user management.
        /// </summary>
        internal const String OpenUserManagement = "auth://TestCenter/OpenUserManagement";

        // Unique identifier definitions

        /// <summary>
        /// Acknowledge event unique identifier.
        /// </summary>
        internal static readonly Guid AcknowledgeEventID = Guid.Parse(input: "1FB4F43F-8799-4FD9-B0D5-06775E860A16");

        /// <summary>
        /// Unique identifier to open the user management.
        /// </summary>
        internal static readonly Guid OpenUserManagementID = Guid.Parse(input: "21e3f64e-035c-43ba-ad20-0e42c7956801");

        #endregion Public
    }
}
