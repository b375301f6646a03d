/*
 * Contract for a named report document whose body is a JsonDocument, set from a JSON string and
 * readable back as one.
 */
using System.Text.Json;
using Calteto.Repository;

namespace Cards.Documents.Interfaces
{
	public interface IReportDoc
	{
		string Name { get; set; }
		string ReportClass { get; set; }
		JsonDocument Report { get; set; }

		void SetReport(string json);

		public string GetJsonReportString();
	}
}
