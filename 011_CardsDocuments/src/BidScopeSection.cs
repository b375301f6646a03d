namespace Cards.Documents;

/// <summary>Fixed layout regions for the scope editor and finished bid reports.</summary>
public enum BidScopeSection
{
    /// <summary>
    /// Main is 0, the default region.
    /// </summary>
    Main = 0,
    Header,
    Footer
}
