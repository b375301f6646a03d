using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Velopack;

namespace Dorririo;

/// <summary>
/// The user's answer per release version (download, skip, or the release they went back from),
/// kept as JSON in this computer's local application data. Actions are stored by member name.
/// </summary>
public sealed class SkippedReleaseStore {

	private static readonly JsonSerializerOptions Options = new() {
		WriteIndented = true,
		Converters = { new JsonStringEnumConverter() }
	};

	private readonly string _path;

	public SkippedReleaseStore( string path ) {
		_path = path;
	}

	public static SkippedReleaseStore Active { get; } = new( Path.Combine(
		Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "DorriRio", "skipped-releases.json" ) );

	/// <summary>The stored answers; none when nothing was stored or the file cannot be read.</summary>
	public IReadOnlyDictionary<string, SkippedUpdateAction> Load() {
		try {
			if ( File.Exists( _path ) )
				return JsonSerializer.Deserialize<Dictionary<string, SkippedUpdateAction>>( File.ReadAllText( _path ), Options )
					?? new Dictionary<string, SkippedUpdateAction>();
		} catch ( Exception ex ) when ( ex is IOException or UnauthorizedAccessException or JsonException ) {
		}
		return new Dictionary<string, SkippedUpdateAction>();
	}

	public void Skip( SemanticVersion version ) => Save( version, SkippedUpdateAction.Skip );

	public void Allow( SemanticVersion version ) => Save( version, SkippedUpdateAction.Download );

	/// <summary>The release the user went back from is not offered again unasked.</summary>
	public void RememberLeftVersion( SemanticVersion version ) => Save( version, SkippedUpdateAction.Ask );

	private void Save( SemanticVersion version, SkippedUpdateAction action ) {
		var choices = new Dictionary<string, SkippedUpdateAction>( Load() ) { [version.ToString()] = action };
		Directory.CreateDirectory( Path.GetDirectoryName( _path )! );
		File.WriteAllText( _path, JsonSerializer.Serialize( choices, Options ) );
	}

}
