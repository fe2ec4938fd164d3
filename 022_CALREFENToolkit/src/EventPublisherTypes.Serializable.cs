/*
 * Declares data-contract event arguments for product view changes, measurement group start and
 * stop, and measurement unit initialization changes; the DataMember properties are the serialized
 * fields. ProductViewChangedArgs derives from EventArgs and stores ProcessControllerName itself,
 * while the other two pass it to ProcessControllerEventArgs.
 */
using System;
using CALREFEN.Common.Reflection;
using CALREFEN.Process;
using CALREFEN.Toolkit.Calculation;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace CALREFEN.Toolkit
{
	/// <summary>
	/// The event args for the method that indicates the view of the method has changed.
	/// </summary>
	/// 
	[DataContract]
	[ReflectionKnownType]
	public class ProductViewChangedArgs : EventArgs
	{
		public ProductViewChangedArgs(string processControllerName, string selectedViewName)
		{
			SelectedViewName = selectedViewName;
			ProcessControllerName = processControllerName;
		}

		[DataMember]
		public string SelectedViewName { get; private set; }

		[DataMember]
		public string ProcessControllerName { get; private set; }
	}

	[DataContract]
	[ReflectionKnownType]
	public class ProcessControllerMeasurementGroupEventArgs : ProcessControllerEventArgs
	{
		/// <summary>
		/// CycleId is unsigned 64-bit, so it cannot be negative; GroupInfo is typed as the base
		/// class GroupInfoBase.
		/// </summary>
		public ProcessControllerMeasurementGroupEventArgs(string processControllerName, UInt64 cycleId,
			GroupInfoBase groupInfo)
			: base(processControllerName)
		{
			CycleId = cycleId;
			GroupInfo = groupInfo;
		}

		[DataMember]
		public UInt64 CycleId { get; private set; }

		[DataMember]
		public GroupInfoBase GroupInfo { get; private set; }
	}

	[DataContract]
	[ReflectionKnownType]
	public class MeasurementUnitInitializedStateChangedEventArgs : ProcessControllerEventArgs
	{
		/// <summary>
		/// Unlike the other args here, both properties have public setters, so they can be changed
		/// after construction.
		/// </summary>
		[DataMember]
		public string MeasurementUnitName { get; set; }

		[DataMember]
		public bool Initialied { get; set; }

		public MeasurementUnitInitializedStateChangedEventArgs(string processControllerName, string measurementUnitName,
			bool initialied) : base(processControllerName)
		{
			MeasurementUnitName = measurementUnitName;
			Initialied = initialied;
		}
	}
}
