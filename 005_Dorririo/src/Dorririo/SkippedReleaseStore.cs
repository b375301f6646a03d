using System;
using System.IO;
using System.Text.Json;

using Velopack;

namespace Dorririo;

/// <summary>
/// The releases the user turned down: the one they chose to skip and the one they went back from.
/// </summary>
public sealed class SkippedReleaseRecord {

	public string? SkippedVersion { get; set; }

	public string? LeftVersion { get; set; }

}

/// <summary>
/// Keeps the <see cref="SkippedReleaseRecord"/> of this user in a small file, so a skipped
/// release stays skipped across runs.
/// </summary>
public sealed class SkippedReleaseStore {

	public static SkippedReleaseStore Active { get; } = new( Path.Combine(
		Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Dorririo", "skipped-release.json" ) );

	private readonly string _path;

	public SkippedReleaseStore( string path ) {
		_path = path;
	}

	/// <summary>The stored record; an empty one when there is none or it cannot be read.</summary>
	public SkippedReleaseRecord Load() {
		try {
			if ( File.Exists( _path ) )
				return JsonSerializer.Deserialize<SkippedReleaseRecord>( File.ReadAllText( _path ) ) ?? new SkippedReleaseRecord();
		} catch ( Exception ex ) when ( ex is IOException or UnauthorizedAccessException or JsonException ) {
			// An unreadable record skips nothing.
		}
		return new SkippedReleaseRecord();
	}

	/// <summary>The user chose not to download <paramref name="version"/>.</summary>
	public void Skip( SemanticVersion version )
		=> Change( r => r.SkippedVersion = version.ToString() );

	/// <summary>The user chose to download <paramref name="version"/>: it is no longer turned down.</summary>
	public void Allow( SemanticVersion version )
		=> Change( r => {
			var v = version.ToString();
			if ( r.SkippedVersion == v ) r.SkippedVersion = null;
			if ( r.LeftVersion == v ) r.LeftVersion = null;
		} );

	/// <summary>The user went back from <paramref name="version"/> to an earlier release.</summary>
	public void RememberLeftVersion( SemanticVersion version )
		=> Change( r => r.LeftVersion = version.ToString() );

	private void Change( Action<SkippedReleaseRecord> change ) {
		var record = Load();
		change( record );
		var folder = Path.GetDirectoryName( _path );
		if ( !string.IsNullOrEmpty( folder ) ) Directory.CreateDirectory( folder );
		File.WriteAllText( _path, JsonSerializer.Serialize( record ) );
	}

}
