/*
 * Contract for a password change form holding old, new and confirmation values.
 */
namespace Calteto.Login
{
	public interface IChangePasswordModel
	{
		string OldPassword { get; set; }
		string NewPassword { get; set; }
		string ConfirmPassword { get; set; }
	}
}
