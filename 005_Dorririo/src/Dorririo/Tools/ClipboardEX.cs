/*
 * Extension methods that copy a job's or bid's job info to the clipboard, and do nothing when that
 * text is null or blank.
 */
using Cards.Documents;
using System.Windows;
using Calteto.Tools;

namespace DorriRio.Tools;

public static class ClipboardEX
{
	public static void CopyJobInfoToClipboard(this IJob doc) {
		string? res = doc.GetJobInfo();
		if (!res.IsNullOrWhiteSpace()) {
			Clipboard.SetText(res);
		}
	}

	public static void CopyJobInfoToClipboard(this IBid doc) {
		string? res = doc.GetJobInfo();
		if (!res.IsNullOrWhiteSpace()) {
			Clipboard.SetText(res);
		}
	}

}
