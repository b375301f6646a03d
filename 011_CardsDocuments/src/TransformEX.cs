namespace Cards.Documents;

public static class TransformEX
{
    /// <summary>
    /// A new TDest carrying the same-named public properties of the source.
    /// </summary>
    public static TDest Transform<T, TDest>(this T source) where TDest : new()
    {
        var dest = new TDest();
        source.Map(dest);
        return dest;
    }
}
