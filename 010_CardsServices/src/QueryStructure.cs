/*
 * Choices for joining query terms and for how a value matches.
 */
using Cards.Documents;

namespace Cards.Services
{
    public enum QueryOperator { AND, OR }
    public enum QueryEqual { EQUAL, LIKE, CONTAINS }
}
