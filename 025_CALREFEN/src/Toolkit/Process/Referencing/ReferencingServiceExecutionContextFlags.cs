using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
	/// <summary>
	/// Defines the context in which a referencing service operation is executed.
	/// </summary>
	[DataContract]
	[Flags]
	public enum ReferencingServiceExecutionContextFlags
	{
		/// <summary>
		/// These are bit flags, so values may be combined. Each member is a distinct power of two,
		/// from 1 to 256, and None is 0.
		/// </summary>
		[EnumMember]
		None = 0,

		[EnumMember]
		Normal = 1,

		[EnumMember]
		Manual = 2,

		[EnumMember]
		SuppressReferenceConditionRequestDialogs = 4,

		[EnumMember]
		IgnoreSafety = 8,

		[EnumMember]
		Triggered = 16,

		/// <summary>
		/// The member name is spelled as it stands. It is part of the data contract, so renaming it
		/// would break serialized values.
		/// </summary>
		[EnumMember]
		SuppressIntegrationTimeDetermintation = 32,

		[EnumMember]
		ShowReferenceResultWarningDialogs = 64,

		[EnumMember]
		SuppressSystemEvents = 128,

		[EnumMember]
		AskForProbe = 256,
	}
}
