/*
 * Paper sizes offered: Letter, Legal and Tabloid.
 */
namespace DorriRio
{
    public enum PageSize
    {
        Letter,
        Legal,
        Tabloid
    }
}
