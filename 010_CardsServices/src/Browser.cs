/*
 * Opens a URL through the operating system shell: UseShellExecute hands the string to the
 * platform's default handler, and DesktopBrowserService forwards to it.
 */
using System.Diagnostics;

namespace Cards.Services
{
    public static class Browser
    {
        public static void Open( string url )
        {
            // Some platforms have issues with URI, so use ProcessStartInfo
            var psi = new ProcessStartInfo(url);
            psi.UseShellExecute = true;
            
            Process.Start(psi);

               
        }
    }

    public sealed class DesktopBrowserService : IBrowserService
    {
        public void OpenUrl(string url) => Browser.Open(url);
    }
}
