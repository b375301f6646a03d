/*
 * Status-row content that raises CloseStatus to ask for its dismissal.
 */
namespace DorriRio.Shell
{
    using System;

    public interface IStatusContent
    {
        event Action CloseStatus;
    }
}
