/*
 * Access levels numbered from NONE at 0 up to CREATEMODIFY at 4.
 */
namespace Cards.Documents;

public enum AuthLevel
{
	NONE = 0,
	READ = 1,
	MODIFY = 2,
	CREATE = 3,
	CREATEMODIFY = 4
}
