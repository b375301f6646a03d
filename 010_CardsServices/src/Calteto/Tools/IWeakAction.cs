/*
 * Declares a callback that runs with a message, plus the recipient object it reports.
 */
namespace Calteto.Tools
{
    public interface IWeakAction
    {
        void Execute(object message);

        object Recipient { get; }
    }
}
