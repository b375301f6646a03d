/*
 * Asks the user for a save location and returns the stream from OpenFile for the chosen file. For
 * the extension pdf, the filter lists PDF files (*.pdf) followed by All files. The caller owns the
 * returned stream, and null means the dialog was cancelled. The second overload resolves a special
 * folder to its path first.
 */
using System;

namespace Cards.Services
{
    public class FileService
    {
        public static System.IO.Stream SaveFile(string extension, string filename, string defaultPath)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = extension,
                Filter = $"{extension.ToUpper()} files (*.{extension})|*.{extension}|All files (*.*)|*.*",
                FilterIndex = 1,
                FileName = filename,
                InitialDirectory = defaultPath
            };

            if (dialog.ShowDialog() == true)
            {
                return dialog.OpenFile();
            }
            return null;
        }

        public static System.IO.Stream SaveFile(string extension, string filename, Environment.SpecialFolder folder)
        {
            return SaveFile(extension, filename, Environment.GetFolderPath(folder));
        }
    }
}
