/*
 * Contract for a shell that can set up its main font.
 */
namespace DorriRio
{
    public interface IShell
    {
        void SetupMainFont();
    }
}
