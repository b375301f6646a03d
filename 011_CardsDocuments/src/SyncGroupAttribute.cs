using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using System.Reflection;
using Calteto.Repository;
using Calteto.Tools;
using System.Linq;
using Cards.Services;

namespace Cards.Documents
{
    /// <summary>
    /// Used to classify what kind of data is being synced with another device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SyncGroupAttribute : Attribute
    {
        /// <summary>
        /// A class may carry several of these attributes; each one produces its own broadcast name.
        /// </summary>
        string _groupname;
        string? _parentIdProperty;
        bool _includeCompanyId;

        /// <summary>
        /// Classify classes to be used in data synchronization
        /// </summary>
        /// <param name="groupName">The group the data should be syncronized.</param>
        public SyncGroupAttribute(string groupName, bool includeCompanyId = true) { _groupname = groupName; _includeCompanyId = includeCompanyId; }

        /// <summary>
        /// Classify classes to be used in data synchronization.
        /// </summary>
        /// <param name="groupName">The group the data should be syncronized.</param>
        /// <param name="parentIdProperty">This is the parent property of the data to be syncronized. For example,
        /// the JobBillings would be syncronized by the JobNumber.</param>
        public SyncGroupAttribute(string groupName, string? parentIdProperty, bool includeCompnayId = true) { _groupname = groupName; _parentIdProperty = parentIdProperty; _includeCompanyId = includeCompnayId; }

        public string? ParentPropertyId => _parentIdProperty;

        public string? GroupName => _groupname;

        public bool IncludeCompanyId => _includeCompanyId;

        /// <summary>
        /// Retrieves a enumerable for SyncGroup attributes on a class;
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static IEnumerable<SyncGroupAttribute> GetSyncGroupAttributes(Type t)
        {
            // Inherited attributes are not read, so each document type must declare its own sync
            // groups.
            object[] atts = t.GetCustomAttributes(typeof(SyncGroupAttribute), false);

            foreach (object att in atts)
            {
                if (att is SyncGroupAttribute st)
                {
                    yield return st;
                }
            }
        }

        /// <summary>
        /// Returns listed sync groups for a GroupSyncMessage
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetSyncGroups(JsonDocument obj)
        {
            // Yields nothing when the document's type cannot be resolved.
            Type? t = obj.DocumentType();
            if (t is not null)
            {
                var gs = SyncGroupAttribute.GetSyncGroupAttributes(t);
                foreach (var g in gs)
                {
                    yield return g.GetGroup(obj);
                }
            }
        }

        /// <summary>
        /// Retrieves sync group string to be used in a broadcast;
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetGroup(JsonDocument obj)
        {
            // With parent property and company both present, this gives e.g.
            // "JobBillings<>J100<>C1". If the property is absent, the id segment is left out.
            GroupSync gs = new GroupSync();
            gs.GroupName = _groupname;
            if (_parentIdProperty.NotEmpty())
            {
                string? parentid = obj.Property(_parentIdProperty)?.ToString();
                gs.GroupId = parentid;
            }

            if (_includeCompanyId)
            {
                // The company comes from the document's own "CompanyId" property, not from the
                // active company.
                string? companyId = obj.Property("CompanyId")?.ToString();
                gs.CompanyId = companyId;
            }


            return gs.GetGroup();
        }
    }


    /// <summary>
    /// Carries only the composed group name, not its separate segments.
    /// </summary>
    public class GroupSyncMessage
    {
        public string? GroupName { get; set; }
    }

    public class GroupSync
    {
        public string? GroupName { get; set; }
        public string? GroupId { get; set; }
        public string? CompanyId { get; set; } = null;

        /// <summary>
        /// Overwrites any CompanyId set earlier with the active company before composing the name.
        /// </summary>
        public GroupSyncMessage ToMessage(ILocator loc)
        {
            ActiveData ad = loc.Current.Resolve<ActiveData>();
            CompanyId = ad.CompanyId;
            return new GroupSyncMessage() { GroupName = this.GetGroup() };
        }

        /// <summary>
        /// Retrieves string representation of the group.
        /// </summary>
        /// <returns>Returns string representation of the group.</returns>
        public string GetGroup()
        {
            // Segments are joined with "<>", and empty segments are skipped: "Jobs", "J100", "C1"
            // gives "Jobs<>J100<>C1", and "Jobs", no id, "C1" gives "Jobs<>C1". No segment may
            // contain "<>", because the legacy split relies on it.
            StringBuilder sb = new System.Text.StringBuilder();
            bool sep = false;

            void Separate()
            {
                if (sep)
                {
                    sb.Append("<>");
                }
            }

            if (GroupName.NotEmpty())
            {
                sb.Append(GroupName);
                sep = true;
            }

            if (GroupId.NotEmpty())
            {
                Separate();
                sb.Append(GroupId);
                sep = true;
            }

            // With IncludeCompanyId false, the company is never appended, even when CompanyId is
            // set.
            if (IncludeCompanyId&&CompanyId.NotEmpty())
            {
                Separate();
                sb.Append(CompanyId);
            }

            return sb.ToString();
        }

        public bool IncludeCompanyId { get; set; } = true;
    }

    /// <summary>
    /// Translates synchronize group strings to the legacy broadcast names that
    /// older clients still subscribe to.
    /// </summary>
    /// <remarks>
    /// Every canonical three-part '{group}[<>{id}]<>{companyId}' group is also
    /// published under its legacy two-part '{group}[<>{id}]' name. Names that do
    /// not have three parts are published only as they are.
    /// </remarks>
    public static class SyncGroupBroadcastNames
    {
        /// <summary>
        /// Returns the distinct set of broadcast group names for a document: the canonical
        /// SyncGroups plus their legacy two-part equivalents where a company scope is present.
        /// </summary>
        public static IEnumerable<string> FromDocument(JsonDocument document)
        {
            return FromGroups(SyncGroupAttribute.GetSyncGroups(document));
        }

        /// <summary>
        /// Returns the distinct set of broadcast group names for a collection of canonical groups,
        /// each canonical followed by its legacy equivalent where the canonical is company-scoped.
        /// </summary>
        public static IEnumerable<string> FromGroups(IEnumerable<string> canonicalGroups)
        {
            // Ordinal de-duplication drops a name already yielded, such as the same legacy name
            // reached from two canonical groups. The result is lazy, so each enumeration starts a
            // fresh set.
            HashSet<string> sent = new HashSet<string>(StringComparer.Ordinal);

            foreach (string canonical in canonicalGroups)
            {
                foreach (string name in Enumerate(canonical))
                {
                    if (sent.Add(name))
                    {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the name to broadcast for a single canonical group: the canonical name itself,
        /// followed by the legacy two-part name when the canonical is a three-part company-scoped group.
        /// </summary>
        public static IEnumerable<string> Enumerate(string canonicalGroup)
        {
            // Null, empty or blank names produce no broadcast names at all.
            if (string.IsNullOrWhiteSpace(canonicalGroup))
            {
                yield break;
            }

            yield return canonicalGroup;

            string? legacy = TryGetLegacyTwoPartName(canonicalGroup);

            if (legacy is not null && !string.Equals(legacy, canonicalGroup, StringComparison.Ordinal))
            {
                yield return legacy;
            }
        }

        /// <summary>
        /// Converts a canonical three-part '{group}[<>{id}]<>{companyId}' group name into its
        /// legacy two-part '{group}[<>{id}]' equivalent by dropping the trailing company segment.
        /// </summary>
        /// <returns>The legacy two-part name, or null when the input is not a three-part name.</returns>
        internal static string? TryGetLegacyTwoPartName(string canonicalGroup)
        {
            string[] parts = canonicalGroup.Split("<>");

            // A company-scoped name without an id, e.g. "Jobs<>C1", splits into two parts and so
            // gets no legacy twin.
            if (parts.Length != 3)
            {
                // Already a two-part (or otherwise unscoped) name - no legacy twin to publish.
                return null;
            }

            return parts[0] + "<>" + parts[1];
        }
    }


}
