/*
 * Employee data extended by team short name, team name and account.
 */
namespace EvraFen.Data
{
	public interface IEmployeeTeam : IEmployee
		{
		string TeamShortName { get; }

		string TeamName { get; }

		string Account { get; }
	}
}
