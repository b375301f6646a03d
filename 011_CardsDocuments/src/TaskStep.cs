/*
 * Sub-document for one task step, with a description and a completion flag, both written through
 * Set.
 */
using Calteto.Documents;

namespace Cards.Documents
{
    public class TaskStep : SubDocument
    {
        private string? description;

        public string? Description
        {
            get => description;
            set => Set(ref description, value);
        }

        private bool completed;

        /// <summary>
        /// The underlying backing field remains a non-nullable bool.
        /// </summary>
        public bool? Completed
        {
            get => completed;
            // Null is stored as false, so after setting null the getter returns false.
            set => Set(ref completed, value ?? false);
        }
    }
}
