/*
 * Creates results from group info, identifier, description and value, and derives group info from
 * a result or supplies a default.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    public interface IResultFactory
    {
        GroupInfoBase DefaultGroupInfo { get; }

        GroupInfoBase CreateGroupInfoFromResult(IResult result);

        IResult CreateResult(GroupInfoBase groupInfo, ulong identifier, ResultDescription resultDescription, object value);
    }
}
