using System;
using CALREFEN.Common.Reflection;
using CALREFEN.Process;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Product;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Will be fired when the pattern was changed successfully (pattern set and validated).
	/// </summary>
	/// 
	[DataContract]
	[ReflectionKnownType]
	// ReSharper disable once InconsistentNaming
	public class ProductChangeEventArgs : ProcessControllerEventArgs
	{
		/// <summary>
		/// Carries the product for both the change request topic and the changed topic.
		/// </summary>
		public ProductChangeEventArgs(string processControllerName, IProductDefinition product)
			: base(processControllerName)
		{
			Product = product;
		}

		[DataMember]
		public IProductDefinition Product { get; private set; }
	}

	[DataContract]
	[ReflectionKnownType]
	// ReSharper disable once InconsistentNaming
	public class EquipmentParametersChangeEventArgs : ProcessControllerEventArgs
	{
		public EquipmentParametersChangeEventArgs(string processControllerName, SystemEquipmentParameter equipmentParameters)
			: base(processControllerName)
		{
			EquipmentParameters = equipmentParameters;
		}

		[DataMember]
		public SystemEquipmentParameter EquipmentParameters { get; private set; }
	}

	/// <summary>
	/// Start and stop share one args type; IsRunning tells which happened.
	/// </summary>
	[DataContract]
	[ReflectionKnownType]
	public class ProcessControllerStartStopEventArgs : ProcessControllerEventArgs
	{
		public ProcessControllerStartStopEventArgs(bool isRunning, Exception exception, string processControllerName)
			: base(processControllerName)
		{
			IsRunning = isRunning;
			// UnhandledException has no DataMember, so it is lost when the args are serialized and
			// is null on the receiving side.
			UnhandledException = exception;
		}

		[DataMember]
		public bool IsRunning { get; protected set; }

		public Exception UnhandledException { get; protected set; }
	}

	/// <summary>
	/// The event args for the method that indicates the state of the method has changed from one state to another.
	/// </summary>
	/// 
	[DataContract]
	[ReflectionKnownType]
	// ReSharper disable once InconsistentNaming

	public class ProcessControllerStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Unlike its siblings this derives from EventArgs directly, so it stores the controller
		/// name itself instead of passing it to a base.
		/// </summary>
		public ProcessControllerStateChangedEventArgs(string sourceState, string destinationState, string processControllerName)
		{
			SourceState = sourceState;
			DestinationState = destinationState;
			ProcessControllerName = processControllerName;
		}

		[DataMember]
		public string SourceState { get; private set; }

		[DataMember]
		public string DestinationState { get; private set; }

		[DataMember]
		public string ProcessControllerName { get; protected set; }
	}
}
