/*
 * Names six web task kinds, from All through Single.
 */
namespace Dorririo.UI.Tasks;

public enum WebTaskKind
{
    All,
    Mine,
    FollowUp,
    Document,
    Sub,
    Single,
}
