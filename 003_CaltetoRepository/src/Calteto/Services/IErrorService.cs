/*
 * Contract for reporting an exception, one message or several messages asynchronously.
 */
namespace Calteto.Services
{
    public interface IErrorService
    {
        Task SendAsync(Exception ex);
        Task SendAsync(string error);
        Task SendAsync(IEnumerable<string> errors);
    }
}
