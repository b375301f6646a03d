/*
 * Keeps the ordered list of properties a list is grouped by, with a display header for each. It
 * also packs a property and its header into one string for drag and drop. Grouping must be enabled
 * before properties can be added, and disabling it discards them.
 */
using System;
using System.Collections.Generic;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Pairs a grouped property with its header; a list of these is handed to the group panel.
    /// </summary>
    public readonly struct EditGroupChip
    {
        public EditGroupChip(string property, string header)
        {
            Property = property;
            Header = header;
        }

        public string Property { get; }
        public string Header { get; }
    }

    public sealed class EditListGroupState
    {
        public const bool EnabledByDefault = false;
        public const string DragFormat = "Calteto.UI.Tools.EditColumnGroup";

        /// <summary>
        /// The order of addition is the order of the grouping levels, so the first property added
        /// becomes the outer group.
        /// </summary>
        private readonly List<string> _properties = new List<string>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.Ordinal);

        public bool IsEnabled { get; private set; }

        public IReadOnlyList<string> Properties => _properties;

        public IReadOnlyList<EditGroupChip> Chips
        {
            get
            {
                List<EditGroupChip> chips = new List<EditGroupChip>(_properties.Count);
                foreach (string prop in _properties)
                {
                    // A property without a stored header falls back to its own name.
                    string header = _headers.TryGetValue(prop, out string? h) ? h : prop;
                    chips.Add(new EditGroupChip(prop, header));
                }
                return chips;
            }
        }

        public void SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            if (!enabled)
            {
                // Clearing here means grouping starts with no properties when it is enabled again.
                _properties.Clear();
                _headers.Clear();
            }
        }

        public bool TryAdd(string property, string? header)
        {
            if (!IsEnabled || string.IsNullOrWhiteSpace(property))
            {
                return false;
            }
            // Duplicates are refused, so each property appears once as a grouping level.
            if (_properties.Contains(property))
            {
                return false;
            }
            _properties.Add(property);
            // A blank header is replaced by the property name, so every added property has a
            // non-blank header.
            _headers[property] = string.IsNullOrWhiteSpace(header) ? property : header!;
            return true;
        }

        public bool Remove(string property)
        {
            // Removal works even while grouping is disabled. The result tells whether the property
            // was in the list.
            if (string.IsNullOrWhiteSpace(property))
            {
                return false;
            }
            _headers.Remove(property);
            return _properties.Remove(property);
        }

        public static string PackDrag(string property, string? header)
        {
            // A null header packs as "Amount\n", which TryUnpackDrag reads back with the header
            // equal to the property.
            return property + "\n" + header;
        }

        public static bool TryUnpackDrag(string? packed, out string? property, out string? header)
        {
            property = null;
            header = null;
            if (string.IsNullOrEmpty(packed))
            {
                return false;
            }
            // Splitting into at most two parts keeps any later newlines in the header:
            // "Amount\nTotal\nnet" gives the property "Amount" and the header "Total\nnet".
            string[] parts = packed.Split('\n', 2);
            property = parts[0];
            if (string.IsNullOrWhiteSpace(property))
            {
                return false;
            }
            header = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? parts[1] : property;
            return true;
        }
    }
}
