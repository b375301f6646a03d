using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Calteto.Repository;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Cards.Documents;

/// <summary>
/// Automatic field-level three-way merge of Cards documents -- the client resolver used when
/// a write hits a concurrency conflict. Each property is merged by its own JSON row against the
/// last synced snapshot, not the whole document: two edits merge as long as they touch different
/// fields (and different array items). A single-property conflict surfaces as a field prompt the
/// caller can show only for the changed fields.
/// 
/// The snapshot is <see cref="DocumentEditBase.Recall"/>, which is the caller's merge base.
/// Serialization goes through <see cref="DocumentEditBase.Options"/>, and Newtonsoft aliases are
/// read by name after the deserialize.
/// </summary>
public static class DocumentThreeWayMerge
{
	/// <summary>
	/// Merges this document -- the caller's <see cref="DocumentEditBase.Recall"/> snapshot as base,
	/// <paramref name="mine"/> as the local side -- with the freshly read <paramref name="theirs"/>,
	/// groups and all.
	/// </summary>
	public static DocumentMergeResult MergeDocuments(IDocument mine, IDocument theirs)
	{
		// A missing or non-object snapshot becomes an empty base, so every field present on either
		// side looks newly added and only differing values conflict.
		JsonObject? baseNode = DocumentEditBase.Recall(mine) as JsonObject ?? new JsonObject();

		JsonObject? mineNode = null;
		// Serializing mine reads live UI-bound state, so it runs on the dispatcher; theirs is a
		// fresh read and is serialized on the calling thread.
		DispatcherService.CurrentDispatcher.Invoke(() =>
			mineNode = JsonSerializer.SerializeToNode(mine, mine.GetType(), DocumentEditBase.Options) as JsonObject);
		JsonObject? theirsNode = JsonSerializer.SerializeToNode(theirs, theirs.GetType(), DocumentEditBase.Options) as JsonObject;

		// Merge on the persisted shape: one transform for all three sides.
		StripReadOnly(mine.GetType(), baseNode);
		StripReadOnly(mine.GetType(), mineNode);
		StripReadOnly(theirs.GetType(), theirsNode);

		return Merge(baseNode, mineNode, theirsNode, Groups(mine.GetType()));
	}

	static IReadOnlyList<IThreeWayMergeGroup> Groups(Type type)
	{
		List<IThreeWayMergeGroup> groups = [];
		foreach (ThreeWayMergeGroupAttribute attribute in type.GetCustomAttributes<ThreeWayMergeGroupAttribute>(inherit: true))
			if (Activator.CreateInstance(attribute.Group) is IThreeWayMergeGroup group)
				groups.Add(group);
		return groups;
	}

	/// <summary>
	/// Drops members the type declares read-only or ignored from the matching node, unless
	/// another settable member persists under the same JSON name. Settable members are walked
	/// recursively, arrays by their element type.
	/// </summary>
	static void StripReadOnly(Type type, JsonNode? node)
	{
		if (node is JsonArray array)
		{
			Type? element = ElementType(type);
			if (element is null)
				return;
			foreach (JsonNode? item in array)
				StripReadOnly(element, item);
			return;
		}
		if (node is not JsonObject obj)
			return;
		HashSet<string> persisted = PersistedJsonNames(type);
		foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
		{
			if (prop.GetIndexParameters().Length != 0)
				continue;
			string name = JsonName(prop);
			if (!obj.ContainsKey(name))
				continue;
			if (!prop.CanWrite || prop.GetCustomAttribute<JsonIgnoreAttribute>(inherit: true) is not null)
			{
				// A read-only member sharing its JSON name with a settable one (e.g. a computed
				// alias) must not remove the settable member's value.
				if (!persisted.Contains(name))
					obj.Remove(name);
				continue;
			}
			// A settable child may still hold read-only children at any depth.
			StripReadOnly(prop.PropertyType, obj[name]);
		}
	}

	static string JsonName(PropertyInfo prop) =>
		prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? prop.Name;

	/// <summary>
	/// Wire names under which the type is settable: the JSON name of every public, settable,
	/// non-ignored property. What the read-only strip must keep.
	/// </summary>
	static HashSet<string> PersistedJsonNames(Type type)
	{
		HashSet<string> names = new(StringComparer.Ordinal);
		foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			if (prop.GetIndexParameters().Length == 0 && prop.CanWrite
				&& prop.GetCustomAttribute<JsonIgnoreAttribute>(inherit: true) is null)
				names.Add(JsonName(prop));
		return names;
	}

	/// <summary>The element type of a collection: the array's, or its IEnumerable&lt;T&gt;.</summary>
	static Type? ElementType(Type type)
	{
		if (type.IsArray)
			return type.GetElementType();
		// The type itself is appended so a type that is IEnumerable<T> directly, such as an
		// interface, still resolves.
		foreach (Type candidate in type.GetInterfaces().Append(type))
			if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				return candidate.GetGenericArguments()[0];
		return null;
	}

	/// <summary>Merges three document snapshots field by field; conflicts are left in mine.</summary>
	public static DocumentMergeResult Merge(JsonNode? baseNode, JsonNode? mine, JsonNode? theirs) =>
		Merge(baseNode, mine, theirs, []);

	/// <summary>
	/// Merges two snapshots against their common base: edits on different fields combine, and
	/// only a field changed differently on both sides is left as a conflict for UI.
	/// </summary>
	public static DocumentMergeResult Merge(JsonNode? baseNode, JsonNode? mine, JsonNode? theirs,
		IReadOnlyList<IThreeWayMergeGroup> groups)
	{
		List<DocumentFieldConflict> conflicts = [];
		JsonObject merged = MergeObject(baseNode as JsonObject, mine as JsonObject, theirs as JsonObject, "", conflicts, groups);
		return new DocumentMergeResult(merged, conflicts);
	}

	/// <summary>
	/// Copies the merged body onto the caller's document: the caller keeps its identity, every
	/// writable property takes the value deserialized from the merged body, list items keep the
	/// caller's own subtype instances where the ids match, and the caller's ETag is restored
	/// afterwards so the write carries it as its condition.
	/// </summary>
	public static void CopyOnto(IDocument target, JsonObject merged)
	{
		// Saved first because the deserialize and property copies below would otherwise overwrite
		// it with the merged body's value.
		string? etag = ((IDocumentBase)target).ETag;

		// A merged body that doesn't deserialize has nothing to copy onto -- bail rather than
		// apply a broken body.
		string mergedJson = merged.ToJsonString();
		IDocument? fresh = (IDocument?)JsonSerializer.Deserialize(mergedJson, target.GetType(), DocumentEditBase.Options);
		if (fresh is null)
			return;
		// Newtonsoft aliases have no System.Text.Json mapping, so they are read by name off `merged`.
		ApplyNewtonsoftNames(fresh, merged);
		// Scalars are then read from the merged body by their wire names, once for every
		// resolvable member and once more for members that still differ.
		ApplyJsonScalars(fresh, merged, onlyMismatches: false);
		ApplyJsonScalars(fresh, merged, onlyMismatches: true);

		DispatcherService.CurrentDispatcher.Invoke(() =>
		{
			List<PropertyInfo> props = Writable(target.GetType());
			foreach (PropertyInfo prop in props)
				Assign(target, fresh, prop);

			// Setting one property can change another, so non-list properties that still differ
			// from the fresh values are assigned again, in two passes.
			for (int pass = 0; pass < 2; pass++)
				foreach (PropertyInfo prop in props)
					if (!IsList(prop.PropertyType))
					{
						object? newValue = prop.GetValue(fresh);
						if (!Equals(newValue, prop.GetValue(target)))
							prop.SetValue(target, newValue);
					}

			// After lists may have been replaced with fresh instances, children are re-linked to
			// their parent.
			if (target is BaseDocument baseDocument)
				baseDocument.AttachChildren();
		});
		((IDocumentBase)target).ETag = etag;
	}

	/// <summary>
	/// Lists keep the caller's own item instances (a mapped subtype with its private fields)
	/// where the incoming item has the same id; everything else takes the fresh reference.
	/// </summary>
	static void Assign(object target, object fresh, PropertyInfo prop)
	{
		object? incoming = prop.GetValue(fresh);
		// Keeping the same IList instance (cleared and refilled) also preserves any bindings the
		// caller has on the collection.
		if (prop.GetValue(target) is IList current && incoming is IList items
			&& IsList(prop.PropertyType) && TryKeepSubclassItems(current, items))
			return;
		prop.SetValue(target, incoming);
	}

	/// <summary>
	/// Replaces matching items' base-type instances with the caller's own subtype instances,
	/// copying the wire members over -- the deserializer produces the property's element type,
	/// losing subclasses and their private fields. Returns false when no item needs it or when
	/// a current item has no id.
	/// </summary>
	static bool TryKeepSubclassItems(IList current, IList incoming)
	{
		Dictionary<string, object?> currentById = new(StringComparer.Ordinal);
		foreach (object? item in current)
		{
			string? id = IdOf(item);
			// A single current item without a usable id abandons the keep-subtype path, so the
			// whole list takes fresh instances.
			if (id is null)
				return false;
			currentById[id] = item;
		}

		bool anySubclass = false;
		foreach (object? item in incoming)
			if (IdOf(item) is string id && currentById.TryGetValue(id, out object? mine) && mine!.GetType() != item!.GetType()
				&& item.GetType().IsAssignableFrom(mine!.GetType()))
			{
				anySubclass = true;
				break;
			}
		if (!anySubclass)
			return false;

		List<object?> updated = [];
		HashSet<string> added = new(StringComparer.Ordinal);
		foreach (object? item in incoming)
		{
			// Incoming items without an id are dropped here, and a duplicate id keeps only its
			// first occurrence.
			if (IdOf(item) is not string id || !added.Add(id))
				continue;
			if (currentById.TryGetValue(id, out object? mine) && mine!.GetType() != item!.GetType()
				&& item.GetType().IsAssignableFrom(mine.GetType()))
			{
				foreach (PropertyInfo wire in Writable(item.GetType()))
				{
					PropertyInfo? localProp = mine.GetType().GetProperty(wire.Name);
					// List members of the kept instance take the merged list, keeping their own
					// subtype items where the ids match.
					if (localProp is not null && localProp.CanWrite)
					{
						object? value = wire.GetValue(item);
						if (!IsList(localProp.PropertyType) || !(localProp.GetValue(mine) is IList nested
							&& value is IList nestedItems && TryKeepSubclassItems(nested, nestedItems)))
							localProp.SetValue(mine, value);
					}
				}
				updated.Add(mine);
			}
			else
				updated.Add(item);
		}
		current.Clear();
		foreach (object? item in updated)
			current.Add(item);
		return true;
	}

	/// <summary>
	/// Reads every scalar property's value from the merged body by its wire name and assigns it;
	/// nested objects are walked recursively. Lists and properties with a JSON converter are skipped.
	/// 
	/// With <paramref name="onlyMismatches"/> only members whose value differs are assigned.
	/// </summary>
	static void ApplyJsonScalars(object target, JsonObject merged, bool onlyMismatches)
	{
		foreach (PropertyInfo prop in Writable(target.GetType()))
		{
			if (IsList(prop.PropertyType) || HasJsonConverter(prop))
				continue;
			string? key = JsonKey(prop, merged);
			if (key is null || !merged.TryGetPropertyValue(key, out JsonNode? node))
				continue;
			// Strings are classes but are scalars here; other class-typed members are walked into,
			// never replaced, and a null child is left as it is.
			if (prop.PropertyType != typeof(string) && prop.PropertyType.IsClass)
			{
				if (node is not JsonObject nested)
					continue;
				if (prop.GetValue(target) is { } child)
					ApplyJsonScalars(child, nested, onlyMismatches);
				continue;
			}
			object? value = null;
			if (node is not null)
				value = ReadValue(prop, node);
			else if (prop.PropertyType.IsValueType && Nullable.GetUnderlyingType(prop.PropertyType) is null)
				continue;
			if (onlyMismatches && Equals(prop.GetValue(target), value))
				continue;
			prop.SetValue(target, value);
		}
	}

	/// <summary>
	/// Whether the property carries a System.Text.Json converter attribute, matched by type name.
	/// Such properties are left as the deserializer produced them.
	/// </summary>
	static bool HasJsonConverter(PropertyInfo prop)
	{
		foreach (object attribute in prop.GetCustomAttributes(inherit: true))
			if (attribute.GetType().FullName == "System.Text.Json.Serialization.JsonConverterAttribute")
				return true;
		return false;
	}

	static object? ReadValue(PropertyInfo prop, JsonNode node) =>
		JsonSerializer.Deserialize(node.ToJsonString(), prop.PropertyType, DocumentEditBase.Options);

	static string? JsonKey(PropertyInfo prop, JsonObject merged)
	{
		// The property's wire names, tried in order: its own JsonPropertyName, then the
		// Newtonsoft name, then the C# name.
		string? name = prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name;
		if (!string.IsNullOrEmpty(name) && merged.ContainsKey(name))
			return name;
		string? newtonsoft = prop.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName;
		if (!string.IsNullOrEmpty(newtonsoft) && merged.ContainsKey(newtonsoft))
			return newtonsoft;
		// Returning null means the merged body has no value for the property, so it keeps what the
		// deserializer produced.
		return merged.ContainsKey(prop.Name) ? prop.Name : null;
	}

	/// <summary>
	/// Properties with a Newtonsoft name that differs from the C# name and no JsonPropertyName:
	/// the System.Text.Json deserialize reads them from the C# name, so their values are read
	/// from the merged body under the Newtonsoft name instead.
	/// </summary>
	static void ApplyNewtonsoftNames(object target, JsonObject merged)
	{
		foreach (PropertyInfo prop in Writable(target.GetType()))
		{
			string? name = prop.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName;
			if (string.IsNullOrEmpty(name) || name == prop.Name
				|| prop.GetCustomAttribute<JsonPropertyNameAttribute>() is not null)
				continue;
			if (merged.TryGetPropertyValue(name, out JsonNode? node) && node is not null)
				prop.SetValue(target, ReadValue(prop, node));
		}
	}

	static List<PropertyInfo> Writable(Type type) =>
		[.. type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(prop => prop.GetIndexParameters().Length == 0
				&& prop.CanWrite
				&& prop.Name != "ETag"
				&& prop.GetCustomAttribute<JsonIgnoreAttribute>(inherit: true) is null)];

	static bool IsList(Type type) => type != typeof(string) && typeof(IList).IsAssignableFrom(type);

	static string? IdOf(object? item) =>
		(item?.GetType().GetProperty("Id") ?? item?.GetType().GetProperty("id")) is { } id
			&& id.GetValue(item) is string { Length: > 0 } value
			? value : null;

	static JsonObject MergeObject(JsonObject? baseObj, JsonObject? mine, JsonObject? theirs,
		string path, List<DocumentFieldConflict> conflicts, IReadOnlyList<IThreeWayMergeGroup>? groups = null)
	{
		JsonObject result = [];
		Dictionary<string, IThreeWayMergeGroup> groupByKey = new(StringComparer.Ordinal);
		foreach (IThreeWayMergeGroup group in groups ?? [])
			foreach (string key in group.Keys)
				groupByKey.TryAdd(key, group);
		HashSet<IThreeWayMergeGroup> mergedGroups = [];

		foreach (string key in Keys(baseObj, mine, theirs))
		{
			string childPath = path.Length == 0 ? key : path + "." + key;

			if (groupByKey.TryGetValue(key, out IThreeWayMergeGroup? group))
			{
				// The first key of a group seen triggers the whole group; its later keys are
				// skipped via the continue.
				if (mergedGroups.Add(group))
					MergeGroup(group, baseObj, mine, theirs, path, result, conflicts);
				continue;
			}
			if (IsServerField(key))
			{
				// Server system fields are not the user's edit: theirs wins, then mine, then base.
				JsonNode? value = Value(theirs, key) ?? Value(mine, key) ?? Value(baseObj, key);
				if (value is not null)
					result[key] = value.DeepClone();
				continue;
			}

			JsonNode? b = Value(baseObj, key);
			JsonNode? m = Value(mine, key);
			JsonNode? t = Value(theirs, key);

			// Checked before the base comparisons so an identical edit on both sides, including
			// both removing the key (both null), never counts as a conflict.
			if (JsonNode.DeepEquals(m, t))
			{
				if (m is not null)
					result[key] = m.DeepClone();
				continue;
			}
			if (JsonNode.DeepEquals(m, b))
			{
				if (t is not null)
					result[key] = t.DeepClone();
				continue;
			}
			if (JsonNode.DeepEquals(t, b))
			{
				if (m is not null)
					result[key] = m.DeepClone();
				continue;
			}

			// Recursion passes no groups, so merge groups only apply to the document's top-level
			// keys.
			if (m is JsonObject mObj && t is JsonObject tObj && (b is null || b is JsonObject))
			{
				result[key] = MergeObject(b as JsonObject, mObj, tObj, childPath, conflicts);
				continue;
			}
			// Arrays are merged by item only when every item on all three sides has a non-empty
			// string id; one id-less item turns the whole field into a single conflict.
			if (m is JsonArray mArr && t is JsonArray tArr && (b is null || b is JsonArray)
				&& IsIdList(b as JsonArray) && IsIdList(mArr) && IsIdList(tArr))
			{
				result[key] = MergeArray(b as JsonArray, mArr, tArr, childPath, conflicts);
				continue;
			}

			// The conflict leaves the key out of result, so until a side is chosen the merged body
			// lacks this field entirely.
			conflicts.Add(new DocumentFieldConflict(childPath, m?.DeepClone(), t?.DeepClone(), result, key, null, null));
		}
		return result;
	}

	/// <summary>
	/// One group's fields as a unit: when exactly one side changed them, that side's values win
	/// wholesale; when both changed them the group's own merge decides, and a left-behind
	/// conflict is recorded against the group's first key so any UI has something to prompt on.
	/// </summary>
	static void MergeGroup(IThreeWayMergeGroup group, JsonObject? baseObj, JsonObject? mine, JsonObject? theirs,
		string path, JsonObject result, List<DocumentFieldConflict> conflicts)
	{
		JsonObject b = Slice(baseObj, group.Keys);
		JsonObject m = Slice(mine, group.Keys);
		JsonObject t = Slice(theirs, group.Keys);

		// A group where only theirs changed, or both made the same change, takes mine's slice;
		// since they are equal to each other or to base, the outcome matches a key-by-key merge.
		JsonObject? merged = JsonNode.DeepEquals(m, t) || JsonNode.DeepEquals(t, b)
			? m : JsonNode.DeepEquals(m, b) ? t : group.Merge(b, m, t);

		// A null from the group's own merge means it couldn't reconcile; the group's keys are then
		// absent from result until a side is chosen.
		if (merged is null)
		{
			// Assumes every group declares at least one key; an empty Keys list throws here.
			string firstKey = group.Keys[0];
			conflicts.Add(new DocumentFieldConflict(path.Length == 0 ? firstKey : path + "." + firstKey,
				m, t, result, null, null, null, group.Keys));
			return;
		}
		WriteKeys(result, merged, group.Keys);
	}

	static JsonObject Slice(JsonObject? obj, IReadOnlyList<string> keys)
	{
		JsonObject slice = [];
		foreach (string key in keys)
			if (obj is not null && obj.TryGetPropertyValue(key, out JsonNode? value))
				slice[key] = value?.DeepClone();
		return slice;
	}

	/// <summary>
	/// Writes exactly the group's keys: a key present in the chosen values is set, one the
	/// chosen side doesn't have is removed -- so a group decision lands as a unit.
	/// </summary>
	internal static void WriteKeys(JsonObject target, JsonObject? values, IReadOnlyList<string> keys)
	{
		foreach (string key in keys)
		{
			if (values is not null && values.TryGetPropertyValue(key, out JsonNode? value) && value is not null)
				target[key] = value.DeepClone();
			else
				target.Remove(key);
		}
	}

	static JsonArray MergeArray(JsonArray? baseArray, JsonArray mine, JsonArray theirs,
		string path, List<DocumentFieldConflict> conflicts)
	{
		JsonArray result = [];
		Dictionary<string, JsonObject> baseById = Map(baseArray);
		Dictionary<string, JsonObject> mineById = Map(mine);
		Dictionary<string, JsonObject> theirsById = Map(theirs);

		HashSet<string> seen = new(StringComparer.Ordinal);
		// Output order follows mine first, then items only theirs has; an item's position in
		// theirs is not kept when mine also has it.
		foreach (string id in Ids(mine).Concat(Ids(theirs)))
		{
			// Ids appearing in both lists are merged once; a repeated id within one array keeps
			// only its last object in the maps.
			if (!seen.Add(id))
				continue;
			bool inBase = baseById.TryGetValue(id, out JsonObject? b);
			bool inMine = mineById.TryGetValue(id, out JsonObject? m);
			bool inTheirs = theirsById.TryGetValue(id, out JsonObject? t);
			string itemPath = path + "[id=" + id + "]";

			if (inMine && inTheirs)
				result.Add(MergeObject(inBase ? b : null, m!, t!, itemPath, conflicts));
			else if (inMine)
			{
				// Removed remotely: a local edit becomes a conflict, an untouched item is
				// dropped; a local add always wins.
				if (inBase && !JsonNode.DeepEquals(m, b))
					conflicts.Add(new DocumentFieldConflict(itemPath, m!.DeepClone(), null, null, null, result, id));
				else if (!inBase)
					result.Add(m!.DeepClone());
			}
			else if (inTheirs)
			{
				if (inBase && !JsonNode.DeepEquals(t, b))
					conflicts.Add(new DocumentFieldConflict(itemPath, null, t!.DeepClone(), null, null, result, id));
				else if (!inBase)
					result.Add(t!.DeepClone());
			}
		}
		return result;
	}

	static bool IsServerField(string key) =>
		key is "_etag" or "_ts" or "_rid" or "_self" or "_attachments";

	static bool IsIdList(JsonArray? array)
	{
		if (array is null)
			return true;
		foreach (JsonNode? item in array)
			if (ReadId(item) is null)
				return false;
		return true;
	}

	internal static string? ReadId(JsonNode? node) =>
		node is JsonObject obj && obj["id"] is JsonValue v && v.TryGetValue(out string? s) && !string.IsNullOrEmpty(s) ? s : null;

	static JsonNode? Value(JsonObject? obj, string key) =>
		obj is not null && obj.TryGetPropertyValue(key, out JsonNode? v) ? v : null;

	static IEnumerable<string> Keys(JsonObject? a, JsonObject? b, JsonObject? c)
	{
		HashSet<string> seen = new(StringComparer.Ordinal);
		// Keys are yielded in first-seen order across base, mine, theirs, which fixes the merged
		// body's property order.
		foreach (JsonObject? obj in new[] { a, b, c })
			if (obj is not null)
				foreach (KeyValuePair<string, JsonNode?> pair in obj)
					if (seen.Add(pair.Key))
						yield return pair.Key;
	}

	static Dictionary<string, JsonObject> Map(JsonArray? array)
	{
		Dictionary<string, JsonObject> map = new(StringComparer.Ordinal);
		if (array is null)
			return map;
		foreach (JsonNode? item in array)
			if (item is JsonObject obj && ReadId(obj) is { } id)
				map[id] = obj;
		return map;
	}

	static List<string> Ids(JsonArray? array)
	{
		List<string> ids = [];
		HashSet<string> seen = new(StringComparer.Ordinal);
		foreach (JsonNode? item in array ?? [])
			if (ReadId(item) is { } id && seen.Add(id))
				ids.Add(id);
		return ids;
	}
}

/// <summary>The outcome of a field-level merge: the merged JSON body and the conflicts that remain.</summary>
public sealed class DocumentMergeResult
{
	readonly List<DocumentFieldConflict> _conflicts;

	internal DocumentMergeResult(JsonObject document, List<DocumentFieldConflict> conflicts)
	{
		Document = document;
		_conflicts = conflicts;
	}

	/// <summary>The merged document body, ready to send as the write's replacement.</summary>
	public JsonObject Document { get; }

	/// <summary>Property-level conflicts still to resolve: nothing here blocks the write itself.</summary>
	public IReadOnlyList<DocumentFieldConflict> Conflicts => _conflicts;

	/// <summary>Resolves one conflict: <c>takeMine</c> keeps the caller's value, otherwise theirs.</summary>
	public void Apply(string path, bool takeMine) =>
		_conflicts.First(c => c.Path == path).Write(takeMine);

	/// <summary>Applies every selected conflict; paths absent from the dictionary keep the merged base.</summary>
	public void ApplyAll(IReadOnlyDictionary<string, bool> picks)
	{
		foreach (DocumentFieldConflict conflict in _conflicts)
			if (picks.TryGetValue(conflict.Path, out bool takeMine))
				conflict.Write(takeMine);
	}
}

/// <summary>One property that both sides of a save changed and that could not merge automatically.</summary>
public sealed class DocumentFieldConflict
{
	internal DocumentFieldConflict(string path, JsonNode? mine, JsonNode? theirs, JsonObject? objectParent,
		string? property, JsonArray? arrayParent, string? itemId,
		IReadOnlyList<string>? groupKeys = null)
	{
		Path = path;
		Mine = mine;
		Theirs = theirs;
		ObjectParent = objectParent;
		Property = property;
		ArrayParent = arrayParent;
		ItemId = itemId;
		GroupKeys = groupKeys;
	}

	/// <summary>Dotted path of the field, with <c>[id=...]</c> segments inside lists of id'd items.</summary>
	public string Path { get; }

	/// <summary>The JSON the caller wants, or <c>(deleted)</c> where the caller removed the field or item.</summary>
	public string MineText => Text(Mine);

	/// <summary>The JSON that is stored now, or <c>(deleted)</c> where the server removed it.</summary>
	public string TheirsText => Text(Theirs);

	// JsonNode payloads stay internal: the public surface is the two display texts and
	// the choose-a-side action.
	internal JsonNode? Mine { get; }
	internal JsonNode? Theirs { get; }
	internal JsonObject? ObjectParent { get; }
	internal string? Property { get; }
	internal JsonArray? ArrayParent { get; }
	internal string? ItemId { get; }

	/// <summary>
	/// The group's keys when the conflict belongs to a merge group: choosing a side replaces
	/// exactly these keys wholesale instead of at one path.
	/// </summary>
	internal IReadOnlyList<string>? GroupKeys { get; }

	internal void Write(bool takeMine)
	{
		JsonNode? choice = takeMine ? Mine : Theirs;

		// Group conflicts replace all group keys together; a key absent from the chosen side is
		// removed.
		if (ObjectParent is not null && GroupKeys is not null)
			DocumentThreeWayMerge.WriteKeys(ObjectParent, choice as JsonObject, GroupKeys);
		else if (ObjectParent is not null && Property is not null)
		{
			if (choice is null)
				ObjectParent.Remove(Property);
			else
				ObjectParent[Property] = choice.DeepClone();
		}
		else if (ArrayParent is not null && ItemId is not null)
		{
			// Remove every occurrence of the item before adding the chosen one.
			for (int i = ArrayParent.Count - 1; i >= 0; i--)
				if (DocumentThreeWayMerge.ReadId(ArrayParent[i]) == ItemId)
					ArrayParent.RemoveAt(i);
			if (choice is not null)
				ArrayParent.Add(choice.DeepClone());
		}
	}

	static string Text(JsonNode? node)
	{
		if (node is null)
			return "(deleted)";
		string json = node.ToJsonString();
		// Display text is truncated to 180 characters, e.g. a 500-character value shows its first
		// 180 followed by "...".
		return json.Length <= 180 ? json : json[..180] + "...";
	}
}
