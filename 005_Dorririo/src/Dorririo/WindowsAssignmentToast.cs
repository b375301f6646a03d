using Cards.Documents;
using Windows.UI.Notifications;

namespace DorriRio;

/// <summary>
/// Posts a Windows toast for an assignment, built from the shared
/// <see cref="AssignmentWatch.BuildToastXml"/> markup.
/// </summary>
internal static class WindowsAssignmentToast
{
    /// <summary>Posts the toast and reports whether Windows took it.
    /// Never throws at the caller.</summary>
    public static bool Show(AssignmentNotice notice)
    {
        try
        {
            var document = new Windows.Data.Xml.Dom.XmlDocument();
            // Malformed markup makes LoadXml throw, which is reported as false.
            document.LoadXml(AssignmentWatch.BuildToastXml(notice));

            // The tag comes from the document id, so a later toast for the same document in this
            // group replaces the earlier one.
            var toast = new ToastNotification(document)
            {
                Tag = AssignmentWatch.ToastTag(notice.DocumentId),
                Group = "Dorririo"
            };
            // The notifier id must stay the same for toasts to be attributed to the same app.
            ToastNotificationManager.CreateToastNotifier("app.Sylanex.Dorririo").Show(toast);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
