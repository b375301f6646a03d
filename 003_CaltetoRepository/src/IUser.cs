namespace Calteto.Repository
{
    /// <summary>
    /// A user is stored as a main document, so it goes through the same repository as other
    /// documents.
    /// </summary>
    public interface IUser : IMainDocument
    {
        /// <summary>
        /// The user's email address.
        /// </summary>
        string Email { get; set; }

        /// <summary>
        /// The user's display name.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// The user's employee ID.
        /// </summary>
        string EmployeeId { get; set; }

        /// <summary>
        /// The user's username.
        /// </summary>
        string username { get; set; }
    }
}
