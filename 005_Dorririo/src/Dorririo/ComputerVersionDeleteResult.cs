/*
 * Carries the outcome of deleting selected computer versions: deleted and failed counts, plus
 * flags for cancellation or an empty selection.
 */
namespace DorriRio
{
    /// <summary>Result of deleting selected computer versions.</summary>
    public readonly record struct ComputerVersionDeleteResult(
        int Deleted,
        int Failed,
        bool Cancelled,
        bool NoneSelected,
        string Confirmation)
    {
        /// <summary>
        /// Both factories report zero deleted and zero failed.
        /// </summary>
        public static ComputerVersionDeleteResult NothingSelected() => new ComputerVersionDeleteResult(0,0, false, true, "");
        public static ComputerVersionDeleteResult WasCancelled(string confirmation)
            => new ComputerVersionDeleteResult(0, 0, true, false, confirmation);
    }
}
