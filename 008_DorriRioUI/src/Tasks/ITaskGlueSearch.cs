using System.ComponentModel;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.UI.Tasks
{
    /// <summary>Client-side glue target search.</summary>
    public interface ITaskGlueSearch : INotifyPropertyChanged
    {
        string SearchText { get; set; }

        bool IsBusy { get; }

        /// <summary>
        /// Search flags chosen by the user; the CanSearch members below decide which of them are
        /// offered.
        /// </summary>
        ITaskSearchFlags Settings { get; }

        System.Collections.IEnumerable SearchItems { get; }

        /// <summary>Enabled when the parent document type matches the searchable target type.</summary>
        bool CanSearchJobs { get; }
        bool CanSearchBids { get; }
        bool CanSearchScopes { get; }
        bool CanSearchPOs { get; }
        bool CanSearchShippers { get; }
        bool CanSearchWOs { get; }

        /// <summary>Uncommenced submittals — default disabled (legacy parity).</summary>
        bool CanSearchSubmittals => false;

        /// <summary>
        /// Prepares the search for the given glue links and parent document; the parent decides
        /// which target types can be searched.
        /// </summary>
        void OpenFor(IEnumerable<Glue> glue, IDocument parent);

        void ClearSearch();
    }
}
