/*
 * Immutable record holding only an Id, set at initialization.
 */
using System.Text.Json.Serialization;

namespace Calteto.Documents
{
    public record SubRecord 
    {
        public string Id { get; init; }
    }

}
