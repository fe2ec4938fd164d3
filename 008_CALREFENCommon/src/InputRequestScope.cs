using System;

namespace CALREFEN.Common
{
	/// <summary>
	/// Enumeration for scope in which the request is available.
	/// </summary>
	[Flags]
	public enum InputRequestScope
	{
		/// <summary>
		/// Allow the input to be request Globally. 
		/// That means all subscribers may provide a suitable response. 
		/// </summary>
		Global = 1 << 0,

		/// <summary>
		/// Allow the input to be request in a defined group, the first
		/// subscriber of this group must provide a suitable response. 
		/// </summary>
		Group = 1 << 1,

		/// <summary>
		/// Allow the input to be requested only from the service instance that raised it.
		/// </summary>
		SpecificServiceInstance = 1 << 2,

		/// <summary>
		/// Show the request as a popup of its own.
		/// </summary>
		Popup = 1 << 3,

		/// <summary>
		/// Requests of the application itself, of external sources, and requests shown after
		/// pending changes.
		/// </summary>
		Application = 1 << 4,
		External = 1 << 5,
		AfterChanges = 1 << 6,

		/// <summary>
		/// Requests that need access rights, and requests for the local user interface only.
		/// </summary>
		Access = 1 << 7,
		Local = 1 << 8,

		// Names the programs use for Global.
		GlobalScope = Global,
		SystemWide = Global,
	}
}
