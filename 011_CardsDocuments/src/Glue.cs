/*
 * Holds one glue entry inside a larger document: a link target id, a description, a name, a label
 * and two display values that are published from outside. Changing the link target or the
 * description clears both published values and raises change events for them, so readers fall back
 * to Description until new values arrive. Name and Label changes leave the published values alone.
 */
using System;
using Calteto.Documents;
namespace Cards.Documents
{
    public class Glue : SubDocument
    {
        private string label = "GeneralGlue";
        public string LinkToId
        {
            get { return linkToId; }
            set
            {
                // Published text is cleared only when Set returns true, so assigning the same id
                // again keeps it.
                if (Set(ref linkToId, value))
                {
                    ClearPublishedText();
                }
            }
        }
        private string linkToId;
        public string Description
        {
            get { return description; }
            set
            {
                if (Set(ref description, value))
                {
                    ClearPublishedText();
                }
            }
        }
        private string description;
        public string Name
        {
            get { return name; }
            set
            {
                Set(ref name, value);
            }
        }
        private string name;
        public string Label
        {
            get { return label; }
            set { Set(ref label, value); }
        }

        private string _displayText;
        private string _resolvedName;

        [System.Text.Json.Serialization.JsonIgnore]
        public string ResolvedName
        {
            get { return _resolvedName; }
        }

        private void ClearPublishedText()
        {
            _displayText = null;
            _resolvedName = null;
            RaisePropertyChanged("DisplayText");
            RaisePropertyChanged("ResolvedName");
        }

        public void PublishResolvedName(string value)
        {
            // Null and empty count as the same value here. Publishing null or empty while nothing
            // is published raises no event, and ResolvedName stays null.
            if (value == null) value = string.Empty;
            if (string.Equals(_resolvedName ?? string.Empty, value, StringComparison.Ordinal))
                return;
            _resolvedName = value;
            RaisePropertyChanged("ResolvedName");
        }

        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplayText { get { return _displayText ?? Description ?? string.Empty; } }

        public void PublishDisplayText(string text)
        {
            if (text == null) text = string.Empty;
            if (string.Equals(_displayText, text, StringComparison.Ordinal)) return;
            // A text equal to Description is not stored while nothing is published, since
            // DisplayText already shows it. With Description "A", publishing "A" does nothing,
            // while publishing "B" is kept and announced.
            if (_displayText == null && string.Equals(text, Description ?? string.Empty, StringComparison.Ordinal)) return;
            _displayText = text;
            RaisePropertyChanged("DisplayText");
        }
    }
}
