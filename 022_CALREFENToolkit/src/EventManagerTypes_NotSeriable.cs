/*
 * Declares event arguments for evaluated results, raw results and status channel data. Each is
 * tied to a process controller name through the base class, and none carries DataContract or
 * DataMember attributes.
 */
using CALREFEN.Math.Calculation;
using CALREFEN.Process;

namespace CALREFEN.Toolkit
{
	public class EvaluatedResultAvailableEventArgs : ProcessControllerEventArgs
	{
		public EvaluatedResultAvailableEventArgs(string processControllerName, ResultCluster results)
			: base(processControllerName)
		{
			Results = results;
		}

		/// <summary>
		/// Gets the results.
		/// </summary>
		/// 
		/// <value>The results.</value>
		public ResultCluster Results { get; private set; }
	}

	/// <summary>
	/// Has the same shape as EvaluatedResultAvailableEventArgs; only the class type tells raw
	/// results from evaluated ones.
	/// </summary>
	public class RawResultAvailableEventArgs : ProcessControllerEventArgs
	{
		public RawResultAvailableEventArgs(string processControllerName, ResultCluster results)
			: base(processControllerName)
		{
			Results = results;
		}

		/// <summary>
		/// Gets the results.
		/// </summary>
		/// 
		/// <value>The results.</value>
		public ResultCluster Results { get; private set; }
	}

	/// <summary>
	/// Data is get-only, so this constructor is the only place it is assigned.
	/// </summary>
	public class StatusChannelDataAvailableEventArgs : ProcessControllerEventArgs
	{
		public StatusChannelDataAvailableEventArgs(string processControllerName, StatusChannelData data) : base(processControllerName)
		{
			Data = data;
		}

		public StatusChannelData Data { get; }
	}
}
