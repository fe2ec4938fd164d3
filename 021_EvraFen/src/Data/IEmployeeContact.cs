/*
 * Employee data extended by a read-only email address.
 */
namespace EvraFen.Data
{
	public interface IEmployeeContact : IEmployee
	{
		string Email { get; }
	}
}
