/*
 * Operations for building conditions and expressions: comparisons, text matching, value-kind
 * checks, grouping and logic tokens, and arithmetic, each with a fixed number.
 */
namespace Cards.Documents
{
    public enum OperationType
    {
        /// <summary>
        /// Numbers are explicit, so reordering members leaves every value unchanged.
        /// </summary>
        Equals = 0,
        NotEquals = 1,
        GreaterThan = 2,
        GreaterThanOrEqual = 3,
        LessThan = 4,
        LessThanOrEqual = 5,
        Contains = 6,
        ContainsCaseSensitive = 7,
        NotContains = 8,
        NotContainsCaseSensitive = 9,
        /// <summary>
        /// From IsDefined = 10 to NotString = 25, each even check is followed by its negation at
        /// the next odd number.
        /// </summary>
        IsDefined = 10,
        NotDefined = 11,
        IsNull = 12,
        NotNull = 13,
        IsObject = 14,
        NotObject = 15,
        IsPrimative = 16,
        NotPrimative = 17,
        IsNumber = 18,
        NotNumber = 19,
        IsArray = 20,
        NotArray = 21,
        IsBool = 22,
        NotBool = 23,
        IsString = 24,
        NotString = 25,
        ArrayContains = 26,
        NotArrayContains = 27,
        Between = 28,
        OpenParenthesis = 29,
        CloseParenthesis = 30,
        And = 31,
        Or = 32,
        StartsWith = 33,
        StartsWithCaseSensative = 34,
        EndsWith = 35,
        EndsWithCaseSensative = 36,
        Add = 37,
        Subtract = 38,
        Multiply = 39,
        Divide = 40,
        Join = 41,
    }
}
