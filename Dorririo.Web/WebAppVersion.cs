using Calteto.Repository;

namespace Dorririo.Web;

/// <summary>The web app's version for the error reports, as the desktop's WPFAppVersion gives its own.</summary>
public class WebAppVersion : IAppVersionService
{
    public string Version => typeof(WebAppVersion).Assembly.GetName().Version!.ToString(3);
}
