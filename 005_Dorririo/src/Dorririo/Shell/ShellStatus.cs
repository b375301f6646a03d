using System;
using Cards.Micro;

namespace DorriRio.Shell
{
    /// <summary>What the shell's status row shows: the text of a status message, marked when it reports an error.</summary>
    [View(typeof(ShellStatusView))]
    public class ShellStatus : IStatusContent
    {
        public ShellStatus(string? description, bool error)
        {
            Description = description ?? string.Empty;
            Error = error;
        }

        public string Description { get; }

        public bool Error { get; }

        public event Action? CloseStatus;

        public void Close() => CloseStatus?.Invoke();
    }
}
