/*
 * Starts Windows Explorer, found through the WINDIR environment variable, on a given path, but
 * only after checking that the path exists. Missing paths are silently ignored, and the two static
 * helpers share no state.
 */
using System.Diagnostics;
using System.IO;

namespace Cards.Services
{
    public static class Folders
    {
        /// <summary>
        /// Open Explorer to the selected file.
        /// </summary>
        public static void OpenFile(String filepath)
        {
            if (new FileInfo(filepath).Exists)
            {
                new Process();
                // Quoting the path keeps one containing spaces as a single argument.
                Process.Start(Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe", "\"" + filepath + "\"");
            }
        }

        /// <summary>
        /// Open Explorer to the folder containing the specified file or folder.
        /// </summary>
        public static void OpenFolder(String filepath)
        {
            // FileInfo.Exists is false for a directory, so folder paths fall through to the else
            // branch.
            if (new FileInfo(filepath) is var fi && fi.Exists)
            {
                new Process();
                // Opens the file's parent folder, not the file itself.
                Process.Start(Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe", "\"" + fi.DirectoryName + "\"");
            }
            else
            {
                // Paths that are neither an existing file nor an existing folder do nothing.
                if (Directory.Exists(filepath))
                {
                    DirectoryInfo di = new DirectoryInfo(filepath);
                    new Process();
                    Process.Start(Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe", "\"" + di.FullName + "\"");
                }
            }
        }
    }
}
