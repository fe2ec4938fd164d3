using System;
using System.Runtime.Serialization;

namespace CALREFEN.Process
{
	/// <summary>
	/// Base of the event arguments a process controller publishes; names the controller that raised them.
	/// </summary>
	[DataContract]
	public class ProcessControllerEventArgs : EventArgs
	{
		public ProcessControllerEventArgs(string processControllerName)
		{
			ProcessControllerName = processControllerName;
		}

		[DataMember]
		public string ProcessControllerName { get; private set; }
	}
}
