/*
 * User role kinds; with implicit values, CLAIMS is 0 through ADMIN 3.
 */
namespace Cards.Documents
{
	public enum UserType
	{
		CLAIMS,
		SUPER,
		COMPANYADMIN,
		ADMIN
	}
}
