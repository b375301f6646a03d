using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
    /// <summary>
    /// Generic frame that can be embedded in a document as a SubDocument 
    /// or managed separately. Typically attachments are used for mobile
    /// applications where someone might wish to take a photo of something
    /// and then attach it to a job.
    /// </summary>
    public class Attachment : SubDocument, IAttachment
    {
        private string? _description;
        private string _blobId;
        private byte[]? _data;
        private AttachmentType _attachmentType;
        private byte[]? _thumbnail;
        private bool superceded;

        public AttachmentType AttachmentType
        {
            get => _attachmentType;
            set { Set(ref _attachmentType, value);}
        }

        /// <summary>
        /// The lower-case name is the serialized JSON name, so renaming it changes the stored
        /// documents.
        /// </summary>
        public  string blobId
        {
            get => _blobId;
            set {Set(ref _blobId, value);}
        }

        public string? Description
        {
            get => _description;
            set {Set(ref _description, value);}
        }

        /// <summary>
        /// The serialized name is spelled "Superceded", and stored documents use that spelling.
        /// </summary>
        public bool Superceded { get => superceded; set => Set(ref superceded, value); }

        /// <summary>
        /// Excluded from JSON, so the raw bytes never appear in the serialized document.
        /// </summary>
        [JsonIgnore()]
        public byte[]? Data
        {
            get => _data;
            set => SimpleSet(ref _data, value);
        }

        [JsonIgnore()]
        public byte[]? Thumbnail
        {
            get => _thumbnail;
            set => SimpleSet(ref _thumbnail, value);
        }
    }
}
