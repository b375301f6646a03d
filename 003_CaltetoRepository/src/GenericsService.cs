/*
 * Turns document type names into CLR types and JSON into document objects. A name comes from a
 * JSON docType, a document, or the part of an id before '~'. It is replaced by its alias and
 * refused if ignored. Otherwise it is probed as namespace.name in each registered namespace and
 * assembly pair in order, then looked up in a simple-name index built from those assemblies. The
 * namespace list and index are guarded by _sync. A found type carrying CacheTypeAttribute is
 * swapped for the attribute's type. Deserialization uses the registered JsonSerializerOptions when
 * set, otherwise the serializer defaults.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    static public class GenericsService
    {
        /// <summary>
        /// List of Assemblies with namespaces where Document types are expected.
        /// These namespaces will be used to construct document object based on a document type.
        /// </summary>
        static List<(string ns, string assbm)> namespaces = new List<(string ns, string assbm)>();
        /// <summary>
        /// Alias lookup is applied once and not chained: if "A" maps to "B" and "B" maps to "C",
        /// resolving "A" probes for "B".
        /// </summary>
        static readonly Dictionary<string, string> _typeAliases = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Used as a set, and the byte value is ignored. Names here resolve to null without any
        /// probing.
        /// </summary>
        static readonly ConcurrentDictionary<string, byte> _ignoredTypes = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);
        /// <summary>
        /// Names already traced as unresolved. TryAdd succeeding only the first time keeps it to
        /// one warning per name for the life of the process.
        /// </summary>
        static readonly ConcurrentDictionary<string, byte> _unresolvedNoted = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);

        /// <summary>
        /// Maps each simple type name to its type across every registered assembly. Null means the
        /// index must be built on the next fallback lookup.
        /// </summary>
        static Dictionary<string, Type> _typesBySimpleName;
        /// <summary>
        /// namespaces.Count when the index was built. A different count forces a rebuild, even if
        /// _typesBySimpleName was not cleared.
        /// </summary>
        static int _indexedNamespaceCount;
        static readonly object _sync = new object();
        /// <summary>
        /// While null, both Deserialize overloads call JsonSerializer without options.
        /// </summary>
        static JsonSerializerOptions _documentJsonOptions;

        #region Serialization
        /// <summary>
        /// Deserializes json into object based on the document type (docType) property included in json document.
        /// </summary>
        /// <param name="json">Json document that include 'docType' property.</param>
        /// <returns></returns>
        public static object AsDocument(this JsonDocument json)
        {
            // Any exception from resolution or deserialization is reported and turned into null.
            // Null therefore covers a null document, an empty docType, an unresolved type and a
            // failed read.
            try
            {
                if (json == null) return null;
                var doctype = json.docType;
                if (doctype.IsEmpty()) return null;
                Type type = DocumentType(doctype);
                if (type != null)
                    return Deserialize(json, type);
            }
            catch (Exception e)
            {
                Calteto.Services.ErrorServiceFactory.Current.SendAsync(e);
            }
            return null;
        }

        public static T Deserialize<T>(JsonDocument json)
        {
            return _documentJsonOptions == null
                ? JsonSerializer.Deserialize<T>(json)
                : JsonSerializer.Deserialize<T>(json, _documentJsonOptions);
        }

        public static object Deserialize(JsonDocument json, Type type)
        {
            return _documentJsonOptions == null
                ? JsonSerializer.Deserialize(json, type)
                : JsonSerializer.Deserialize(json, type, _documentJsonOptions);
        }

        public static JsonDocument AsJson<T>(this T doc) where T : class, IDocument
        {
            try { return doc.FromObject(); }
            catch (Exception e)
            {
                Calteto.Services.ErrorServiceFactory.Current.SendAsync(e);
            }
            return null;
        }

        public static JsonDocument AsJson<T>(this IEnumerable<T> docs) where T : class, IDocument
        {
            try { return (docs).FromObject(); }
            catch (Exception e)
            {
                Calteto.Services.ErrorServiceFactory.Current.SendAsync(e);
            }
            return null;
        }

        public static Type DocumentType(this JsonDocument json)
        {
            if (json == null)
                return null;
            var doctype = json.docType;
            if (doctype.IsEmpty())
                return null;

            return DocumentType(doctype);
        }

        public static Type DocumentType(this IDocument doc)
        {
            if (doc != null)
                return DocumentType(doc.docType);
            return null;
        }

        /// <summary>
        /// Takes the text before the first '~', so "Order~ab12cd34" resolves "Order".
        /// </summary>
        public static Type DocumentTypeFromId(string id)
        {
            var doctype = id?.Substring(0, id.IndexOf('~'));
            return doctype == null ? null : DocumentType(doctype);
        }

        /// <summary>
        /// A later registration of the same alias overwrites the earlier one. Empty arguments are
        /// ignored.
        /// </summary>
        public static void RegisterDocumentTypeAlias(string alias, string documentType)
        {
            if (alias.NotEmpty() && documentType.NotEmpty())
                _typeAliases[alias] = documentType;
        }

        public static Type DocumentType(string doctype)
        {
            if (doctype.IsEmpty())
                return null;
            if (_typeAliases.TryGetValue(doctype, out var aliased))
                doctype = aliased;
            // Ignored names are still traced once, but never sent to the error service.
            if (_ignoredTypes.ContainsKey(doctype))
            {
                NoteUnresolved(doctype, report: false);
                return null;
            }
            (string ns, string assbm)[] registered;
            // Copies the list under the lock, so the probing below, which may load assemblies,
            // runs without holding _sync.
            lock (_sync)
            {
                registered = namespaces.ToArray();
            }
            Type type = null;
            foreach (var nsa in registered)
            {
                // With pair ("Shop.Docs", "Shop") and doctype "Order", this probes
                // "Shop.Docs.Order, Shop". The first registered pair that yields a type wins.
                type = Type.GetType(nsa.ns + "." + doctype + ", " + nsa.assbm);
                if (type != null) break;
            }
            if (type == null)
                type = FindTypeInRegisteredAssemblies(doctype);
            if (type == null)
            {
                NoteUnresolved(doctype, report: true);
                return null;
            }

            if (type != null)
            {
                // A type marked with CacheTypeAttribute is never returned itself; callers get the
                // attribute's CacheType instead.
                var attr = Attribute.GetCustomAttribute(type, typeof(CacheTypeAttribute)) as CacheTypeAttribute;
                if (attr != null) return attr.CacheType;
            }
            return type;
        }

        public static void RegisterIgnoredDocumentType(string doctype)
        {
            if (doctype.NotEmpty())
                _ignoredTypes[doctype] = 0;
        }

        private static void NoteUnresolved(string doctype, bool report)
        {
            // TryAdd fails for a name already noted, so repeats return without tracing or
            // reporting.
            if (!_unresolvedNoted.TryAdd(doctype, 0))
                return;

            var msg = "Type " + doctype + " not found in Namespaces provided of Cards.Repository.GenericsService";
            // Failures while tracing or reporting are swallowed, so DocumentType still returns
            // null normally.
            try
            {
                Trace.TraceWarning(msg);
                if (report)
                    ErrorServiceFactory.Current.SendAsync(new Exception(msg));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the namespace and assembly to probe when resolving a document type name (for example doctype
        /// "MyData" under namespace "MyCompany.Data" in assembly "MyCompany.Data").
        /// </summary>
        /// <param name="docnamespace">CLR namespace that contains the document type.</param>
        /// <param name="docassmbly">Assembly name (no .dll) that defines that type.</param>
        public static void RegisterDocumentNamespace(string docnamespace, string docassmbly)
        {
            // Empty arguments and an already registered pair are ignored, so repeated registration
            // at start-up adds nothing.
            if (docnamespace.IsEmpty() || docassmbly.IsEmpty())
                return;

            lock (_sync)
            {
                foreach (var existing in namespaces)
                {
                    if (existing.ns == docnamespace && existing.assbm == docassmbly)
                        return;
                }
                namespaces.Add((docnamespace, docassmbly));
                // Drops the index so the newly registered assembly is scanned on the next fallback
                // lookup.
                _typesBySimpleName = null;
            }
        }

        static Type FindTypeInRegisteredAssemblies(string doctype)
        {
            lock (_sync)
            {
                var index = _typesBySimpleName;
                if (index == null || _indexedNamespaceCount != namespaces.Count)
                    index = BuildTypeIndexLocked();

                // An exact, case-sensitive name match is preferred over the scan below.
                if (index.TryGetValue(doctype, out var type))
                    return type;

                // Case-insensitive scan. With only "Order" indexed, "order" finds it. If "Order"
                // implements IDocument and "ORDER" does not, "Order" wins. If both implement
                // IDocument, or neither does, the result is ambiguous and null is returned.
                Type match = null;
                bool ambiguous = false;
                foreach (var kvp in index)
                {
                    if (!string.Equals(kvp.Key, doctype, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (match == null)
                        match = kvp.Value;
                    else if (match != kvp.Value)
                    {
                        var matchIsDoc = typeof(IDocument).IsAssignableFrom(match);
                        var candidateIsDoc = typeof(IDocument).IsAssignableFrom(kvp.Value);
                        if (candidateIsDoc && !matchIsDoc)
                        {
                            match = kvp.Value;
                            ambiguous = false;
                        }
                        else if (candidateIsDoc == matchIsDoc)
                            ambiguous = true;
                    }
                }
                return ambiguous ? null : match;
            }
        }

        static Dictionary<string, Type> BuildTypeIndexLocked()
        {
            // Keys are ordinal, so names differing only by case are separate entries. The index
            // holds every type in each assembly, not just those in the registered namespace.
            // TryAdd keeps the first type seen for a simple name.
            var index = new Dictionary<string, Type>(StringComparer.Ordinal);
            var seenAssemblies = new HashSet<string>(StringComparer.Ordinal);

            foreach (var nsa in namespaces)
            {
                var assemblyName = nsa.assbm;
                // An assembly registered under several namespaces is scanned only once.
                if (!seenAssemblies.Add(assemblyName))
                    continue;

                var assembly = ResolveAssembly(assemblyName);
                if (assembly == null)
                    continue;

                foreach (var type in GetAssemblyTypes(assembly))
                {
                    if (type == null || type.Name.Length == 0)
                        continue;
                    index.TryAdd(type.Name, type);
                }
            }

            // Its one caller already holds _sync, so storing the index and count here is done
            // under that lock.
            _typesBySimpleName = index;
            _indexedNamespaceCount = namespaces.Count;
            return index;
        }

        static Assembly ResolveAssembly(string assemblyName)
        {
            // An assembly already loaded with the same simple name is reused. Otherwise it is
            // loaded by name, and a load failure gives null, so that assembly is skipped.
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, assemblyName, StringComparison.Ordinal))
                    return loaded;
            }

            try
            {
                return Assembly.Load(assemblyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static Type[] GetAssemblyTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still indexed.
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        public static void RegisterDocumentJsonOptions(JsonSerializerOptions options)
        {
            // Null is rejected. The options apply to every later Deserialize call.
            _documentJsonOptions = options ?? throw new ArgumentNullException(nameof(options));
        }

        public static JsonSerializerOptions DocumentJsonOptions => _documentJsonOptions;

        #endregion
    }

    /// <summary>
    /// Marks a document type so that DocumentType resolves it to the given CacheType.
    /// </summary>
    public class CacheTypeAttribute : Attribute
    {
        Type _type;
        public CacheTypeAttribute(Type type)
        {
            _type = type;
        }

        public Type CacheType => _type;
    }

}
