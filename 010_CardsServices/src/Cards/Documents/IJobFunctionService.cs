namespace Cards.Documents
{
    /// <summary>
    /// What the documents ask of the job service (Cards.Services.JobFunctionService).
    /// </summary>
    public interface IJobFunctionService
    {
        /// <summary>
        /// The bid a job price was awarded from, or null when it has none.
        /// </summary>
        Task<bid> LoadBid(IJobExtra ex);
    }
}
