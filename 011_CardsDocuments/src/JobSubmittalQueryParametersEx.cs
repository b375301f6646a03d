/*
 * Translates a JobSubmittalQueryParameters object into clauses on a DynamicQueryParameters query
 * for submittals. It appends one clause or group for each criterion that is present and returns
 * the same query so calls can chain. Text criteria are trimmed before use. Multi-field matches are
 * wrapped in OpenParenthesis and CloseParenthesis so their Or operators stay inside one group, and
 * the free-text search also tries to read the text as a date.
 */
using System.Globalization;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class JobSubmittalQueryParametersEx
    {
        public static DynamicQueryParameters<jobSubmittal> AddSubmittalParameters(this DynamicQueryParameters<jobSubmittal> query, JobSubmittalQueryParameters parameters)
        {
            if (parameters.JobNumber.NotEmpty())
            {
                query.AddContains(nameof(jobSubmittal.jobNumber), parameters.JobNumber.Trim());
            }

            if (parameters.Description.NotEmpty())
            {
                query.AddContains(nameof(jobSubmittal.description), parameters.Description.Trim());
            }

            if (parameters.Notes.NotEmpty())
            {
                query.AddContains(nameof(jobSubmittal.notes), parameters.Notes.Trim());
            }

            if (parameters.SentBy.NotEmpty())
            {
                query.AddSentBy(parameters.SentBy.Trim());
            }

            if (parameters.Status is SubmittalStatus status)
            {
                // Status is matched exactly against its display name, not its numeric value.
                query.AddString(nameof(jobSubmittal.status), status.DisplayName(), OperationType.Equals);
            }

            // A DateRange that exists but has no value adds nothing.
            if (parameters.Date is DateRange range && range.HasValue)
            {
                query.AddDate<jobSubmittal>(s => s.date, range);
            }

            if (parameters.Search.NotEmpty())
            {
                query.AddCrossPropertySearch(parameters.Search.Trim());
            }

            return query;
        }

        private static void AddSentBy(this DynamicQueryParameters<jobSubmittal> query, string sentBy)
        {
            query.OpenParenthesis();
            // Path strings such as sentBy.DisplayName address a property of the nested sentBy
            // object.
            query.AddContains($"{nameof(jobSubmittal.sentBy)}.{nameof(jobSubmittal.sentBy.DisplayName)}", sentBy);
            query.Or();
            query.AddContains($"{nameof(jobSubmittal.sentBy)}.{nameof(jobSubmittal.sentBy.Email)}", sentBy);
            query.CloseParenthesis();
        }

        private static void AddCrossPropertySearch(this DynamicQueryParameters<jobSubmittal> query, string search)
        {
            query.OpenParenthesis();
            query.AddContains(nameof(jobSubmittal.description), search);
            query.Or();
            query.AddContains(nameof(jobSubmittal.notes), search);
            query.Or();
            query.AddContains(nameof(jobSubmittal.jobNumber), search);
            query.Or();
            query.AddContains($"{nameof(jobSubmittal.sentBy)}.{nameof(jobSubmittal.sentBy.DisplayName)}", search);
            query.Or();
            query.AddContains($"{nameof(jobSubmittal.sentBy)}.{nameof(jobSubmittal.sentBy.Email)}", search);
            query.Or();
            query.AddContains(nameof(jobSubmittal.status), search);
            query.Or();
            query.AddContains(nameof(jobSubmittal.attachmentNames), search);

            // Only text that parses as a date adds the date branch, which is joined by another Or
            // before the outer group closes.
            if (TryParseSearchDate(search, out var parsed))
            {
                // Using parsed.Date for both ends drops any time part and limits the match to that
                // one calendar day.
                var range = DateRangeEX.FromStartEnd(parsed.Date, parsed.Date);
                query.Or();
                query.OpenParenthesis();
                query.AddDate<jobSubmittal>(s => s.date, range);
                query.CloseParenthesis();
            }

            query.CloseParenthesis();
        }

        private static bool TryParseSearchDate(string search, out DateTime parsed)
        {
            // The current culture is tried first, and the invariant culture only if that fails; a
            // successful second attempt overwrites parsed.
            return DateTime.TryParse(search, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out parsed) ||
                DateTime.TryParse(search, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed);
        }
    }
}
