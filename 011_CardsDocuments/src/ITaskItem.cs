/*
 * A task document that can be glued and can carry attachments. It records who created it, who it
 * is assigned to, who completed it and when, plus a bucket and notes.
 */
using System;
using Calteto.Repository;
using Calteto.Tools;
namespace Cards.Documents
{
    public interface ITaskItem : IDocument, IGlueable, IGlueTarget, IHaveAttachments
    {
        public string Description { get; set; }
        public UserLink CreatedBy { get; set; }
        public UserLink AssignedTo { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Nullable, unlike DateCreated, so a task can exist with no due date; DueTimeSet is a
        /// separate flag beside it.
        /// </summary>
        public DateTime? DateDue { get; set; }
        public bool DueTimeSet { get; set; }  
        public bool Completed { get; set; }
        public DateTime? CompletedOn { get; set; }
        public UserLink CompletedBy { get; set; }
        public string Bucket { get; set; }
        public string Notes { get; set; }
    }
}
