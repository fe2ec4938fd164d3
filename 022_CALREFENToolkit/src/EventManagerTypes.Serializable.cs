/*
 * Defines a result-carrying event argument that, unlike the evaluated and raw result args, is
 * marked for data-contract serialization and reflection known-type registration.
 */
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using CALREFEN.Process;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace CALREFEN.Toolkit
{
	[DataContract]
	[ReflectionKnownType]
	public class ResultAvailableEventArgs : ProcessControllerEventArgs
	{
		public ResultAvailableEventArgs(string processControllerName, ResultCluster results)
			: base(processControllerName)
		{
			Results = results;
		}

		/// <summary>
		/// Gets the results.
		/// </summary>
		/// 
		/// <value>The results.</value>
		[DataMember]
		public ResultCluster Results { get; private set; }
	}
}
