/*
 * Holds task search filters whose setters all go through the inherited Set, with Execute decided
 * by TaskQueryParametersEx. ClearParameters resets every filter, ListParamters yields their values
 * in a fixed order, and FilterString turns the filters that are set into a readable summary.
 */
using Cards.Documents;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calteto.Tools;

namespace Cards.Services
{
	public class TaskQueryParameters : QueryParameters
	{

    public bool Active
    {
      get => this.active;
      set => this.Set(ref this.active, value);
    }
    public string? AssignedTo
    {
      get => this.assignedTo;
      set => this.Set(ref this.assignedTo, value);
    }
    public string? CreatedBy
    {
      get => this.createdBy;
      set => this.Set(ref this.createdBy, value);
    }
    public DateRange? CompletedOn
    {
      get => this._completeDate;
      set => this.Set(ref this._completeDate, value);
    }
    public DateRange? DueDate
    {
      get => this.dueDate;
      set => this.Set(ref this.dueDate, value);
    }
    public DateRange? CreatedDate
    {
      get => this.createdDate;
      set => this.Set(ref this.createdDate, value);
    }
    public int? ActiveDays
    {
      get => this.activeDays;
      set => this.Set(ref this.activeDays, value);
    }
    public string? Description
    {
      get => this.description;
      set => this.Set(ref this.description, value);
    }
    public string? Glue
    {
      get => this.glue;
      set => this.Set(ref this.glue, value);
    }
    public string? GlueId
    {
      get => this.glueid;
      set => this.Set(ref this.glueid, value);
    }
    public string? Bucket
    {
      get => this.bucket;
      set => this.Set(ref this.bucket, value);
    }

    /// <summary>
    /// Computed from the filters on each read, and kept out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public override bool Execute => TaskQueryParametersEx.Execute(this);


    /// <summary>
    /// Active starts true, so a new instance has it set until it is cleared with false.
    /// </summary>
    bool active = true;
    string? assignedTo;
		string? createdBy;
    DateRange? dueDate;
    DateRange? createdDate;
    int? activeDays;
    string? description;
    DateRange? _completeDate;
    string? glue;
    string? userId;
    string? glueid;
    string? bucket;

    /// <summary>
    /// Nulls every filter except Active, which takes the argument; each assignment goes through the
    /// property setter rather than the field.
    /// </summary>
    public void ClearParameters(bool active = true)
    {
      this.Active = active;
      this.AssignedTo = null;
      this.CreatedBy = null;
      this.CompletedOn = null;
      this.DueDate = null;
      this.CreatedDate = null;
      this.ActiveDays = null;
      this.Description = null;
      this.Glue = null;
      this.GlueId = null;
      this.Bucket = null;
    }
    /// <summary>
    /// Yields all eleven filter values in declaration order, including nulls.
    /// </summary>
    public override IEnumerable<object?> ListParamters()
    {
      yield return this.Active;
      yield return this.AssignedTo;
      yield return this.CreatedBy;
      yield return this.CompletedOn;
      yield return this.DueDate;
      yield return this.CreatedDate;
      yield return this.ActiveDays;
      yield return this.Description;
      yield return this.Glue;
      yield return this.GlueId;
      yield return this.Bucket;
    }
    /// <summary>
    /// Joins the filters that are set with " AND "; with Active true and AssignedTo "ops", the
    /// result is "Active: true AND Assigned To: 'ops'". Date ranges appear in their ToString form,
    /// and GlueId has no entry in the summary.
    /// </summary>
    public string FilterString()
    {
      StringBuilder sb = new StringBuilder();
      if (this.Active) { Exec("Active: true"); }
      if (this.AssignedTo != null) { Exec($"Assigned To: '{this.AssignedTo}'"); }
      if (this.CreatedBy != null) { Exec($"Created By: '{this.CreatedBy}'"); }
      if (this.CompletedOn.NotEmpty()) { Exec($"Completed On: {this.CompletedOn}"); }
      if (this.DueDate != null) { Exec($"Due Date: {this.DueDate}"); }
      if (this.CreatedDate != null) { Exec($"Created Date: {this.CreatedDate}"); }
      if (this.ActiveDays != null) { Exec($"Active Days >= {this.ActiveDays}"); }
      if (this.Description.NotEmpty()) { Exec($"Description: {this.Description}"); }
      if (this.Glue.NotEmpty()) { Exec($"Glue: {this.Glue}"); }
      if (this.Bucket.NotEmpty()) { Exec($"Bucket: {this.Bucket}"); }
      return sb.ToString();

      // Writes the separator only when something was already written, so the first entry has no
      // leading AND.
      void Exec(string t)
      {
        if (sb.Length > 0) { sb.Append(" AND "); }
        sb.Append(t);
      }
    }
  }
}
