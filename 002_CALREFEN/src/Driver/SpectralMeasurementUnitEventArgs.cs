using System;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver
{
	/// <summary>
	/// Event arguments for events related to manipulation of manual lamp (when single measuring channel is used).
	/// </summary>
	public class ManualLampStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// If the event is related to startup procedure, the driver does not need to change state of the lamp (the driver will start the lamp during startup procedure),
		/// but sometimes it wants to observe LampChanged events during startup procedure.
		/// <c>false</c> indicates, that the driver wants only to observe state of the lamp.
		/// <c>true</c> indicates, that the driver wants to change state of the lamp.
		/// </summary>
		public bool On { get; private set; }

		/// <summary>
		/// If the event requests driver to change state of the lamp, caption of the message box which will be displayed to user.
		/// The user can agree with change of the state or ignore it.
		/// </summary>
		public string LocalizedCaption { get; private set; }

		/// <summary>
		/// If the event requests driver to change state of the lamp, message of the message box which will be displayed to user.
		/// The user can agree with change of the state or ignore it.
		/// </summary>
		public string LocalizedMessage { get; private set; }

		/// <summary>
		/// The driver detects feedback from event handler, that one of the handlers does not allow to change the lamp state.
		/// If some lamp modification handler needs to have exclusive permission to decide whether the lamp state can be changed,
		/// then this property specifies its name so that other handlers which do not allow the lamp state change can be ignored.
		/// The string specified by this member is not interpreted by the driver in any way, only used for the exclusive behaviour.
		/// </summary>
		public string ExclusiveHandlerName { get; private set; }

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="on"><see cref="On"/></param>
		/// <param name="localizedCaption"><see cref="LocalizedCaption"/></param>
		/// <param name="localizedMessage"><see cref="LocalizedMessage"/></param>
		/// <param name="exclusiveHandlerName"><see cref="ExclusiveHandlerName"/></param>
		public ManualLampStateChangedEventArgs(bool on, string localizedCaption = null, string localizedMessage = null, string exclusiveHandlerName = null)
		{
			// All values are set once here; the properties have private setters, so the arguments
			// are immutable after construction.
			On = on;
			LocalizedCaption = localizedCaption;
			LocalizedMessage = localizedMessage;
			// Null means no handler claims exclusive control of the lamp decision.
			ExclusiveHandlerName = exclusiveHandlerName;
		}
	}

	/// <summary>
	/// Service mode idle is changed. This idle can be changed from a position controller.
	/// </summary>
	public class ServiceModeActionParameter : ComposableActionParameter<bool>
	{
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="value">True if the idle is active</param>
		public ServiceModeActionParameter(bool value = true) : base(value)
		{
		}
	}
}
