using System.Text.Json.Serialization;

namespace Dorririo.UI.Shell;

// Source-generated JsonSerializerContext over the TabGridSort / TabGridFilter lists.
[JsonSerializable(typeof(List<TabGridSort>))]
[JsonSerializable(typeof(List<TabGridFilter>))]
internal sealed partial class TabGridJsonContext : JsonSerializerContext;
