/*
 * Two plain result holders, each with one long value set to zero.
 */
namespace Cards.Services;

public class NextPONumberResult
{
    public long NextPONum { get; set; } = 0;
}

public class NextNumberResult
{
    public long NextNumber { get; set; } = 0;
}
