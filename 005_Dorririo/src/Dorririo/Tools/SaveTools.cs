/*
 * Asks the user whether to save unsaved changes, using default wording when none is given, and
 * passes the answer to the callback.
 */
using DorriRio.Shell;
using System;
using System.Windows;

namespace DorriRio.Tools;

public class SaveTools
{
	public static void CheckSave(Action<bool?> onClosed, string? header = null, string? content = null) {
		bool win = DialogService.Ask(content??"There are unsaved changes.\nDo you want to save them?",header:header??"Save Changes?");
		onClosed(win);
	}
}
