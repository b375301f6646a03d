using System.Diagnostics;
using Cards.Services.Files;

namespace DorriRio.Services
{
    /// <summary>Opens files, folders and web addresses with the programs Windows associates with them.</summary>
    public class WindowsShellLauncher : IShellLauncher
    {
        public void OpenFile(string path) => Start(path);

        public void OpenFolder(string path) => Process.Start(new ProcessStartInfo("explorer.exe", $"\"{path}\"") { UseShellExecute = true });

        public void OpenUrl(string url) => Start(url);

        private static void Start(string target) => Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
    }
}
