/*
 * A named scope text snippet, flagged for scope and for exclusion use. Its text is held in
 * ScopeMarkup's stored form and shown through ScopeMarkup.Present.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class scopeSnippet : TDocument {
	private string name;
	private string scope;
	private bool forScope;
	private bool forExclusions;

	public string Name {
		get => name;
		set => Set(ref name, value);
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string Scope {
		get => ScopeMarkup.Present(scope);
		set => Set(ref scope, ScopeMarkup.Store(value));
	}

	public bool ForScope {
		get => forScope;
		set => Set(ref forScope, value);
	}

	public bool ForExclusions {
		get => forExclusions;
		set => Set(ref forExclusions, value);
	}

	/// <summary>
	/// The deserialized text is passed through ScopeMarkup.Store again, so loaded data is held in
	/// the same form as text set through Scope.
	/// </summary>
	protected override void InternalOnDeserialized() {
		base.InternalOnDeserialized();
		Set(ref scope, ScopeMarkup.Store(scope));
	}
}
