/*
 * Search request with optional text and continuation token; Types and SearchIds start empty rather
 * than null.
 */
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents;

public class SearchQuery
{
    public string? SearchText { get; set; }
    public string? ContinuationToken { get; set; }
    public string[] Types { get; set; } = [];
    public List<string> SearchIds { get; set; } = new();
}
