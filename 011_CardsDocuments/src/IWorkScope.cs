/*
 * A work scope document that can be glued, searched by words and given attachments. It carries
 * numbering, a parent id, template and private flags, an importance value, and creation, start and
 * completion details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;
using NodaTime;
using Calteto.Tools;

namespace Cards.Documents
{
    public interface IWorkScope : ISearchWords, IDocument, IGlueable, IGlueTarget, IHaveAttachments
    {

        public bool Completed { get; set; }
        public UserLink CompletedBy { get; set; }
        public DateTime? CompletedOn { get; set; }
        public UserLink CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// All three start dates are nullable, so DateStart, ShopStart and FieldStart can each be
        /// unset independently.
        /// </summary>
        public DateTime? DateStart { get; set; }
        public string Description { get; set; }
        public DateTime? FieldStart { get; set; }
        public double Importance { get; set; }
        public bool IsTemplate { get; set; }
        public string JobScopeNumber { get; set; }
        public string Number { get; set; }
        public string parentId { get; set; }
        public bool Private { get; set; }
        public DateTime? ShopStart { get; set; }
    }
}
