/*
 * One sort key: a property name and its sort direction.
 */
namespace Cards.Documents;

public record OrderByProperty(string property, SortDirection sort);
