using System.ComponentModel;

namespace Dorririo.UI.Tasks
{
    /// <summary>Search-flag model for the task tab.</summary>
    public interface ITaskSearchFlags : INotifyPropertyChanged
    {
        bool SearchJobs { get; set; }

        bool SearchBids { get; set; }

        bool SearchScopes { get; set; }

        bool SearchPOs { get; set; }

        bool SearchShippers { get; set; }

        bool SearchWOs { get; set; }

        /// <summary>Uncommenced submittals (default off, matching legacy).</summary>
        bool SearchSubmittals { get => false; set { } }
    }
}
