/*
 * An empty class with a parameterless primary constructor and no members.
 */
namespace DorriRio.Jobs;

public class ChangeWorkmensCompViewModel() {
				
}
