/*
 * Creates IResult objects and their GroupInfoBase, either the default one or one derived from an
 * existing result.
 */
namespace CALREFEN.Toolkit.Calculation
{
	using CALREFEN.Math.Calculation;
	using CALREFEN.Toolkit.Interface;

	public interface IResultFactory
	{
		GroupInfoBase DefaultGroupInfo { get; }

		GroupInfoBase CreateGroupInfoFromResult(IResult result);

		IResult CreateResult( GroupInfoBase groupInfo, ulong identifier, ResultDescription resultDescription, object value );
	}
}
