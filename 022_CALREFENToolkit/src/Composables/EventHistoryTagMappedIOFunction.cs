/*
 * Holds the configuration for publishing the state of unacknowledged system events as output tags.
 * Six boolean properties, all true by default, select which counts and last messages are exposed.
 * The function hands itself to a single runtime, which reads these flags when it registers its
 * tags.
 */
using System.Collections.Generic;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
	[ComposableType (ComposableKind.EventHistoryTagMappedIOFunction, displayName: "EventHistoryTagMappedIOFunction")]
	public class EventHistoryTagMappedIOFunction : TagMappedIOFunctionBase
	{
		/// <summary>
		/// Each flag is passed by the runtime as the enable argument when it registers the matching
		/// tag.
		/// </summary>
		[Property ("UnacknowledgedErrorCountEnabled",
			displayName: "EventHistoryIO_UnacknowledgedErrorCountEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_UnacknowledgedErrorCountEnabled_Description",
			DefaultValue = true,
			SortOrder = 10)]
		public bool UnacknowledgedErrorCountEnabled { get; set; }

		[Property ("UnacknowledgedWarningCountEnabled",
			displayName: "EventHistoryIO_UnacknowledgedWarningCountEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_UnacknowledgedWarningCountEnabled_Description",
			DefaultValue = true,
			SortOrder = 11)]
		public bool UnacknowledgedWarningCountEnabled { get; set; }

		[Property ("UnacknowledgedInformationCountEnabled",
			displayName: "EventHistoryIO_UnacknowledgedInformationCountEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_UnacknowledgedInformationCountEnabled_Description",
			DefaultValue = true,
			SortOrder = 12)]
		public bool UnacknowledgedInformationCountEnabled { get; set; }

		[Property ("LastUnacknowledgedErrorEnabled",
			displayName: "EventHistoryIO_LastUnacknowledgedErrorEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_LastUnacknowledgedErrorEnabled_Description",
			DefaultValue = true,
			SortOrder = 13)]
		public bool LastUnacknowledgedErrorEnabled { get; set; }

		[Property ("LastUnacknowledgedWarningEnabled",
			displayName: "EventHistoryIO_LastUnacknowledgedWarningEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_LastUnacknowledgedWarningEnabled_Description",
			DefaultValue = true,
			SortOrder = 14)]
		public bool LastUnacknowledgedWarningEnabled { get; set; }

		[Property ("LastUnacknowledgedInformationEnabled",
			displayName: "EventHistoryIO_LastUnacknowledgedInformationEnabled_Name",
			category: "Output",
			description: "EventHistoryIO_LastUnacknowledgedInformationEnabled_Description",
			DefaultValue = true,
			SortOrder = 15)]
		public bool LastUnacknowledgedInformationEnabled { get; set; }

		/// <summary>
		/// Yields exactly one runtime regardless of the context, so the event history tags exist
		/// once per function.
		/// </summary>
		protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes (TagMappedIOFunctionInitializationContext context)
		{
			yield return new EventHistoryTagMappedIOFunctionRuntime (this);
		}
	}
}
