/*
 * Read-only name, academic title and personnel number of an employee, with a validity period.
 */
namespace EvraFen.Data
{
	public interface IEmployee : ILimitedValidity
	{
		string FirstName { get; }

		string LastName { get; }

		string AcademicTitle { get; }

		string PersonnelNumber { get; }
	}
}
