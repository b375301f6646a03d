using Calteto.Repository;

namespace Cards.Documents;

public static class timecardEX
{
    /// <summary>
    /// A deep copy of the card as a new document: new id, no ETag.
    /// </summary>
    public static timecard Copy(timecard source) => source.CloneNew();
}
