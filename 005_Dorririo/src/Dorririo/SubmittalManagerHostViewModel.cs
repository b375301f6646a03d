using Calteto.Repository;


namespace DorriRio;

/// <summary>
/// Standalone host VM for the Submittal Manager window.
/// Releases its cache and drops its own repository on close so
/// the only documents held are what the user actually worked with.
/// </summary>
public sealed class SubmittalManagerHostViewModel : CardsViewModelBase
{
    public override bool ReleasesCacheOnClose   => true;
    public override bool DropsRepositoryOnClose => true;

    public SubmittalManagerHostViewModel(ILocator loc) : base(loc)
    {
        // Takes its own repository from the locator; the overrides above ask the base to drop it
        // on close.
        Repository = loc.Repository();
    }

    public override string DisplayName => "Submittal Manager";
}
