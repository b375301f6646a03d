namespace DorriRio.Jobs;

/// <summary>
/// The context a view keeps in its resources under the view's name (JobExtrasView looks for
/// "ExtrasView" once loaded).
/// </summary>
public class ViewContext
{
}
