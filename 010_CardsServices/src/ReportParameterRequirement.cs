/*
 * Declares a report parameter requirement that pairs a label and prompt with a predicate telling
 * whether a value is set, plus an empty LastService class.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Mindscape.Raygun4Net;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public sealed record ReportParameterRequirement(string Label, string Prompt, Func<object?, bool> IsSet);

public class LastService
{
}
