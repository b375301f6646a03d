/*
 * Lets callers open a URL through whatever implementation is supplied.
 */
namespace Cards.Services
{
    public interface IBrowserService
    {
        void OpenUrl(string url);
    }
}
