/*
 * Contract for reporting a save status message, flagged as an error or not.
 */
namespace Calteto.Repository
{
    public interface ISaveStatus
    {
        void Report(string message, bool error);
    }
}
