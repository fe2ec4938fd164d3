/*
 * Defines bit flags that steer how a referencing run executes, each member a distinct power of two
 * from 1 << 0 to 1 << 19, so they combine with | and are tested with &; the unmarked names at the
 * end are aliases with equal values.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    [DataContract]
    [Flags]
    public enum ReferencingServiceExecutionContextFlags
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for every value; test it with equality instead.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Normal = 1 << 0,
        [EnumMember] Manual = 1 << 1,
        [EnumMember] SuppressReferenceConditionRequestDialogs = 1 << 2,
        [EnumMember] IgnoreSafety = 1 << 3,
        [EnumMember] Triggered = 1 << 4,
        [EnumMember] SuppressIntegrationTimeDetermintation = 1 << 5,
        [EnumMember] ShowReferenceResultWarningDialogs = 1 << 6,
        [EnumMember] SuppressSystemEvents = 1 << 7,
        [EnumMember] AskForProbe = 1 << 8,
        [EnumMember] ExternalReferenceExecution = 1 << 9,
        [EnumMember] LightSourceControllerAndSpectrometerStorageEnabled = 1 << 10,
        [EnumMember] StoreInReferenceDatabase = 1 << 11,
        [EnumMember] ThrowOnExecute = 1 << 12,
        [EnumMember] ByPassCancelException = 1 << 13,
        [EnumMember] InternalReferencingPreparation = 1 << 14,
        [EnumMember] InternalReferencingBasisPreparation = 1 << 15,
        [EnumMember] ExternalReferencingPreparation = 1 << 16,
        [EnumMember] ExternalReferencingBasisPreparation = 1 << 17,
        [EnumMember] Deprecated = 1 << 18,
        [EnumMember] AssumeReferenceConditionAsFulfilled = 1 << 19,

        // Other names that callers use for the members above.
        NoContext = None,
        IsUserAction = Manual,
        Default = Normal,
        IgnoreUserRequest = SuppressReferenceConditionRequestDialogs,
        ExternalReference = ExternalReferenceExecution,
        ReferencingProbeSensors = AskForProbe
    }
}
