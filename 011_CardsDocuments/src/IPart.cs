/*
 * Describes a part by size, length and quantity, plus an optional job id and mark.
 */
using Calteto.Repository;

namespace Cards.Documents;

public interface IPart : ISize, ILength, IQuan
{
    public string? jobId { get; set; }
    public string? mark { get; set; }

}
