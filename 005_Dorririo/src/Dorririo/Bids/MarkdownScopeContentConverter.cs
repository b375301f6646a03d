using System.Globalization;
using System.Windows.Data;
using Cards.Documents;
using DevExpress.Xpf.RichEdit;

namespace DorriRio.Bids;

/// <summary>
/// Presents a declaration's scope markdown in a RichEdit and converts the editor's
/// document back to markdown when it changes.
/// </summary>
public class MarkdownScopeContentConverter : IValueConverter
{
	readonly HtmlToContentConverter _html = new();
	readonly ScopeEditorContentGate _gate = new();

	/// <param name="value">Scope markdown.</param>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string markdown = value as string ?? "";
		// The same gate sees values in both directions, so markdown the editor just produced and
		// that comes back through the source is not reloaded into the document.
		if (!_gate.AcceptIfChanged(markdown))
			return Binding.DoNothing;

		// A null or empty value becomes an empty document instead of leaving the previous content.
		string html = ScopeMarkup.ToHtml(markdown) ?? "";
		return _html.Convert(html, targetType, parameter, culture);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// An edit that converts back to the same markdown as the last accepted value is not
		// written to the source.
		string markdown = ScopeMarkup.ToMarkdown(_html.ConvertBack(value, targetType, parameter, culture) as string) ?? "";
		if (!_gate.AcceptIfChanged(markdown))
			return Binding.DoNothing;

		return markdown;
	}

	/// <summary>
	/// The document's current content as scope markdown, bypassing the gate that
	/// suppresses unchanged values.
	/// </summary>
	public string EditorMarkdown(object content) =>
		ScopeMarkup.ToMarkdown(_html.ConvertBack(content, typeof(string), null, CultureInfo.CurrentCulture) as string) ?? "";

	/// <summary>
	/// Clears the round-trip memo.
	/// </summary>
	public void Reset() => _gate.Reset();
}
