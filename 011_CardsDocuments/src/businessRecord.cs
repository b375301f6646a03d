namespace Cards.Documents
{
    /// <summary>
    /// Immutable / value-type version of the <see cref="business"/> record.
    /// Designed for caching or snapshot scenarios where the upstream <see cref="business"/>
    /// document may be detached, reloaded, or otherwise invalid.
    /// </summary>
    /// <remarks>
    /// Use this type inside services or DTOs that need a stable copy of a business name + address
    /// without risk of disposed document bindings. Converts implicitly from a live 
    /// <see cref="business"/> document, preserving its current data snapshot.
    /// </remarks>
    public record businessRecord(string Id, string? Name, string? Nickname, addressRecord? address)
    {
        /// <summary>
        /// Empty uses empty strings and addressRecord.Empty, so its name and address parts are
        /// never null.
        /// </summary>
        public static readonly businessRecord Empty = new(string.Empty, string.Empty, string.Empty, addressRecord.Empty);

        /// <summary>
        /// A non-empty Nickname wins over Name. ToString turns a null Display into an empty string.
        /// </summary>
        public string Display => Nickname.IsEmpty() ? Name : Nickname;

        public override string ToString() => Display ?? string.Empty;
	}
}
