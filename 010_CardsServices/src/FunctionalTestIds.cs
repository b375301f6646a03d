/*
 * Plain string constants: each id joins a lowercase type prefix, a tilde and the shared
 * functional-test suffix, while the codes and grades are bare values.
 */
namespace Cards.Services
{
    /// <summary>Fixed ids and codes of the records used by the functional tests.</summary>
    public static class FunctionalTestIds
    {
        public const string CompanyId = "company~functional-test";

        public const string UserId = "user~functional-test";

        public const string EmployeeId = "employee~functional-test";

        public const string TimeCardId = "timecard~functional-test";

        public const string ClockOperationId = "clockoperation~functional-test";

        public const string MaterialTypeId = "mtype~functional-test";

        public const string MaterialSizeId = "msize~functional-test";

        /// <summary>
        /// The shop and field codes are numeric strings, not ints, so they compare as text.
        /// </summary>
        public const string ShopCode = "100";

        public const string FieldCode = "200";

        public const string GradeA36 = "A36";

        public const string GradeA992 = "A992";
    }
}
