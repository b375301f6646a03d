namespace Cards.Documents;

/// <summary>Launch contract for the per-user assignment listener's run-key entry.
/// Pure: formats and recognizes the listener command; no registry or process work.</summary>
public static class AssignmentListenerLaunch
{
   /// <summary>
   /// Entries are recognized by this exact name, so renaming it orphans values written under the
   /// old name.
   /// </summary>
   public const string RunValueName = "Dorririo Assignment Listener";
   public const string ListenerArgument = "--assignment-listener";

   /// <summary>Canonical Run-key command: quoted path plus the listener argument.</summary>
   public static string FormatRunCommand(string exePath)
      => $"\"{exePath}\" {ListenerArgument}";

   /// <summary>
   /// Matching is trimmed and case-insensitive; a null argument list gives false.
   /// </summary>
   public static bool IsListenerCommand(IEnumerable<string> args)
      => args?.Any(a => string.Equals(a.Trim(), ListenerArgument, StringComparison.OrdinalIgnoreCase)) == true;

   /// <summary>Per-user seen-state directory under LocalApplicationData.</summary>
   public static string DefaultStateDirectory()
      => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dorririo", "assignment-watch");

   /// <summary>One seen-state file per signed-in user; sanitizes the id into a filesystem-safe basename.</summary>
   public static string StateFilePath(string directory, string userId)
   {
      // Every character other than ASCII letters, digits, '-', '.' and '_' becomes '_', so "a@b"
      // and "a#b" share "a_b.json".
      var safe = new string((userId ?? "").Select(ch => char.IsAsciiLetterOrDigit(ch) || ch is '-' or '.' or '_' ? ch : '_').ToArray());
      // A null or empty id maps to "user.json".
      if (safe.Length == 0)
         safe = "user";
      if (safe.Length > 80)
         safe = safe[..80];
      return Path.Combine(directory, safe + ".json");
   }
}
