/*
 * Holds a welding procedure's test record: who conducted it, the lab test number, the test date,
 * an arc spot nugget value and a list of test result subdocuments, each with a pass/fail value and
 * a test type.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents.Docs.Welding
{
    public class PQR : WeldingProcedure
    {
        private ObservableDocumentCollection<TestResult> _results;
        string? _arcSpotNugget;
        string? _testDate;
        string? _labTestNumber;
        string? _conductedBy;

        public PQR() : base()
        {
            // Created here so Results is non-null from construction, tied to this document under
            // the name "Results".
            _results = new(this, "Results");
        }

        /// <summary>
        /// These are plain auto-properties, so unlike the other properties their assignments skip
        /// the inherited Set call.
        /// </summary>
        public string? Welder { get; set; }
        public string? WelderId { get; set; }
        
        public ObservableDocumentCollection<TestResult> Results
        {
            get => _results;
            // Assigning null swaps in a new empty collection bound to this document, so the getter
            // never returns null.
            set => Set(ref _results, value ?? new(this, "Results"));
        }

        public string? ConductedBy
        {
            get => _conductedBy;
            set => Set(ref _conductedBy, value);
        }

        public string? LabTestNumber
        {
            get => _labTestNumber;
            set => Set(ref _labTestNumber, value);
        }

        public string? TestDate
        { 
            get => _testDate;
            set => Set(ref _testDate, value);
        }
        public string? ArcSpotNugget
        {
            get => _arcSpotNugget;
            set => Set(ref _arcSpotNugget, value);
        }
    }

    public class TestResult : SubDocument
    {
        string? _passFail;
        string? _testType;
        public TestResult() : base() { }

        public TestResult(IDocument parent, string prop) : base(parent, prop) { }

        /// <summary>
        /// How did the test result.
        /// </summary>
        public string? PassFail
        {
            get => _passFail;
            set => Set(ref _passFail, value);
        }
        /// <summary>
        /// The type of test.
        /// </summary>
        public string? TestType
        {
            get => _testType;
            set => Set(ref _testType, value);
        }
    }
}
