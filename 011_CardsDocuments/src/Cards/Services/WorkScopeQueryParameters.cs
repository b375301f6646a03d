/*
 * Holds the filter fields for querying work scopes, and each property writes through the base
 * Set(ref, value) helper. The extension methods in WorScopeQueryParametersEx read these fields to
 * build the query, and Execute delegates to them to decide whether a query should run.
 * ClearParameters resets every field declared here, and FilterString renders the set ones as a
 * readable summary.
 */
using Cards.Documents;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Services
{
    public class WorkScopeQueryParameters : Cards.Documents.QueryParameters
    {

        private bool active;
        private string? managedBy;
        private string? createdBy;
        private Cards.Documents.DateRange startDate;
        private Cards.Documents.DateRange createdDate;
        private Cards.Documents.DateRange _completeDate;
        private string? glue;
        private string? watchedBy;
        private string userId;

        public bool Active { get => active; set => this.Set(ref active, value); }
        public string? ManagedBy { get => managedBy; set => this.Set(ref managedBy, value); }

        public string UserId { get => userId; set => this.Set(ref userId, value); }

        public string? WatchedBy { get => watchedBy; set => this.Set(ref watchedBy, value); }
        public string? CreatedBy { get => createdBy; set => this.Set(ref createdBy, value); }
        public Cards.Documents.DateRange CompletedOn { get => _completeDate; set => this.Set(ref _completeDate, value); }
        public Cards.Documents.DateRange StartDate { get => startDate; set => this.Set(ref startDate, value); }
        public Cards.Documents.DateRange CreatedDate { get => createdDate; set => this.Set(ref createdDate, value); }
        private int? activeDays;
        public int? ActiveDays { get => activeDays; set => this.Set(ref activeDays, value); }

        private string? description;
        public string? Description { get => description; set => this.Set(ref description, value); }

        public string? Glue { get => glue; set => this.Set(ref glue, value); }

        private string? glueId;
        public string? GlueId { get => glueId; set => this.Set(ref glueId, value); }

        /// <summary>
        /// This value is computed from the other fields on each read and excluded from JSON, so it
        /// is neither written nor read back.
        /// </summary>
        [JsonIgnore]
        public override bool Execute
        {
            get
            {
                return WorScopeQueryParametersEx.Execute(this);
            }
        }

        public void ClearParameters(bool active = true)
        {
            // Active is set to the argument (true by default) rather than cleared, so after a
            // clear the filter still restricts to incomplete scopes unless false is passed.
            this.Active = active;
            this.ManagedBy = null;
            this.WatchedBy = null;
            this.CreatedBy = null;
            this.UserId = null;
            this.CompletedOn = null;
            this.StartDate = null;
            this.CreatedDate = null;
            this.ActiveDays = null;
            this.Description = null;
            this.Glue = null;
            this.GlueId = null;
        }

        public string FilterString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Active)
                Add("Active: true");
            // ManagedBy is shown under the label "Assigned To"; UserId, WatchedBy and GlueId are
            // not shown.
            if (this.ManagedBy != null)
                Add("Assigned To: '" + this.ManagedBy + "'");
            if (CreatedBy != null)
                Add("Created By: '" + this.CreatedBy + "'");
            // CompletedOn is skipped when empty, while StartDate and CreatedDate are shown
            // whenever they are non-null.
            if (this.CompletedOn.NotEmpty())
                Add("Completed On: " + this.CompletedOn.ToString());
            if (this.StartDate != null)
                Add("Start Date: " + this.StartDate.ToString());
            if (this.CreatedDate != null)
                Add("Created Date: " + this.CreatedDate.ToString());
            if (this.ActiveDays is not null)
                Add($"Active Days >= {this.ActiveDays}");
            if (this.Description.NotEmpty())
                Add("Description: " + this.Description);
            if (this.Glue.NotEmpty())
                Add("Glue: " + this.Glue);
            return sb.ToString();

            void Add(string t)
            {
                // The separator goes only before the second and later parts, so Active true and
                // Glue "x" give "Active: true AND Glue: x".
                if (sb.Length > 0)
                    sb.Append(" AND ");
                sb.Append(t);
            }
        }
    }
}
