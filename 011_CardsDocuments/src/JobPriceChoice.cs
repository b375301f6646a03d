/*
 * Holds one job and job-price pairing with a display label, which From builds from a job and a
 * jobExtra. Equality matches on JobPriceId when either side has one, and otherwise on job number
 * and price number, ignoring case.
 */
using System;



namespace Cards.Documents {
	/// <summary>Plain view choice for connecting a bid to one concrete job price.</summary>
	public sealed class JobPriceChoice : IEquatable<JobPriceChoice> {
		public JobPriceChoice(string jobId, string jobNumber, string jobPriceId, string jobPriceNumber, string scope, string label) {
			JobId = jobId ?? string.Empty;
			JobNumber = jobNumber ?? string.Empty;
			JobPriceId = jobPriceId ?? string.Empty;
			JobPriceNumber = jobPriceNumber ?? string.Empty;
			// Unlike the other strings, Scope is stored as given, so it can stay null.
			Scope = scope;
			Label = label ?? string.Empty;
		}

		public string JobId { get; }
		public string JobNumber { get; }
		public string JobPriceId { get; }
		public string JobPriceNumber { get; }
		public string Scope { get; }
		public string Label { get; }

		/// <summary>
		/// Null numbers become empty strings before the label is built, so BidJobLink.Label
		/// receives non-null numbers.
		/// </summary>
		public static JobPriceChoice From(job job, jobExtra extra) {
			var jn = job.number ?? string.Empty;
			var pn = extra.Number ?? string.Empty;
			return new JobPriceChoice(job.Id ?? string.Empty, jn, extra.Id ?? string.Empty, pn, extra.Scope, BidJobLink.Label(jn, pn, extra.Scope));
		}

		public override string ToString() => Label;
		public bool Equals(JobPriceChoice other) {
			if (other is null) return false;
			// If only one side has a JobPriceId, the ordinal compare is made against the other
			// side's empty string, so the two choices are not equal.
			if (!string.IsNullOrEmpty(JobPriceId) || !string.IsNullOrEmpty(other.JobPriceId))
				return string.Equals(JobPriceId, other.JobPriceId, StringComparison.Ordinal);
			return string.Equals(JobNumber, other.JobNumber, StringComparison.OrdinalIgnoreCase) &&
				   string.Equals(JobPriceNumber, other.JobPriceNumber, StringComparison.OrdinalIgnoreCase);
		}
		public override bool Equals(object obj) => obj is JobPriceChoice && Equals((JobPriceChoice)obj);
		/// <summary>
		/// Only JobPriceId is hashed, so all choices without one share the empty-string hash and
		/// are told apart by Equals alone.
		/// </summary>
		public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(JobPriceId ?? string.Empty);
	}
}
