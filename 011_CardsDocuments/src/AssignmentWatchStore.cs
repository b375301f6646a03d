/*
 * Keeps one seen-state as indented JSON at a fixed path. Load returns a fresh state when the file
 * is missing, deserializes to null or throws. Save creates the parent directory before writing.
 */
using System.Text.Json;

namespace Cards.Documents;

/// <summary>Durable seen-state store; an unreadable file loads as empty state, and saves go through a temporary file.</summary>
public sealed class AssignmentWatchStore
{
   static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

   public AssignmentWatchStore(string path)
   {
      Path = path;
   }

   public string Path { get; }

   public AssignmentWatchState Load()
   {
      try
      {
         return !File.Exists(Path)
            ? new AssignmentWatchState()
            : JsonSerializer.Deserialize<AssignmentWatchState>(File.ReadAllText(Path)) ?? new AssignmentWatchState();
      }
      catch (Exception)
      {
         return new AssignmentWatchState();
      }
   }

   public void Save(AssignmentWatchState state)
   {
      // The Path property hides System.IO.Path inside this class, so the static helper needs the
      // global:: qualifier.
      var directory = global::System.IO.Path.GetDirectoryName(Path);
      if (!string.IsNullOrEmpty(directory))
         Directory.CreateDirectory(directory);

      var tempPath = Path + ".tmp";
      File.WriteAllText(tempPath, JsonSerializer.Serialize(state, Json));
      // If the write above throws, the move never runs and the previous file stays as it was.
      File.Move(tempPath, Path, overwrite: true);
   }
}
