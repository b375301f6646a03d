/*
 * Reads and writes attachment bytes and thumbnails through HTTP endpoints under BaseURL, with each
 * thumbnail stored under its attachment id plus a "_thumb" suffix. The Stream methods issue the
 * GET requests, the byte-array Load methods buffer those streams, and the Attachment and
 * IHaveAttachments overloads fill in only the fields that are still empty. The Save methods post
 * raw bytes as application/octet-stream and report whether the server answered with a success
 * status. The locator handed to the constructor goes to the base class and is also kept in a
 * field, which SetLocator can later replace.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.IO;
using Calteto.Repository;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;


namespace Cards.Services
{
    public class AttachmentService : BaseHttpService2, IAttachmentService, IHaveLocator
    {
        private ILocator _loc;
        public ILocator Locator
        {
            get { return _loc; }
        }


        public AttachmentService(ITokenProviderFactory factory, ILocator loc, bool standardScope = true) : base(factory, loc, standardScope)
        {
            _loc = loc;
        }

        /// <summary>
        /// Attachments are fetched one after another, each awaited before the next starts; a null
        /// Attachments list does nothing.
        /// </summary>
        public async Task LoadAttachments(IHaveAttachments item)
        {
            if (item.Attachments != null)
            {
                foreach (var a in item.Attachments)
                {
                    await LoadAttachment(a);
                }
            }
        }

        public async Task LoadThumbnails(IHaveAttachments item)
        {
            if (item.Attachments != null)
            {
                foreach (var a in item.Attachments)
                {
                    await LoadThumbnail(a);
                }
            }
        }

        /// <summary>
        /// A fetch happens only when Data is null or empty, and it always refetches the thumbnail
        /// too, even if one is already present, so this costs two requests.
        /// </summary>
        public async Task LoadAttachment(Attachment attachment)
        {
            if (attachment.Data == null || attachment.Data.Length == 0)
            {
                // A failed download stores an empty array rather than null, so the attachment
                // still counts as not loaded and a later call will try again.
                attachment.Data = await LoadAttachment(attachment.Id);
                attachment.Thumbnail = await LoadThumbnail(attachment.Id);
            }
        }

        public async Task LoadThumbnail(Attachment attachment)
        {
            if (attachment.Thumbnail == null || attachment.Thumbnail.Length == 0)
            {
                attachment.Thumbnail = await LoadThumbnail(attachment.Id);
            }
        }

        /// <summary>
        /// Any non-success status gives an empty array instead of null, so callers never have to
        /// check for null.
        /// </summary>
        public async Task<byte[]> LoadAttachment(string id)
        {
            var stream = await StreamAttachment(id);
            if (stream != null)
            {
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    return ms.ToArray();
                }
            }
            return new byte[0];
        }

        public async Task<byte[]> LoadThumbnail(string id)
        {
            var stream = await StreamThumbnail(id);
            if (stream != null)
            {
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    return ms.ToArray();
                }
            }
            return new byte[0];
        }


        /// <summary>
        /// Returns null for any non-success status code; both byte-array loaders rely on that null
        /// to return an empty array.
        /// </summary>
        public async Task<Stream> StreamAttachment(string id)
        {
            string url = ApiUrl.Combine(BaseURL, $"GetAttachment/{id}");
            HttpResponseMessage response = await GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStreamAsync();
            }
            return null;
        }

        public async Task<Stream> StreamThumbnail(string id)
        {
            // For id "abc" this requests "GetAttachment/abc_thumb", the same key that
            // SaveThumbnail writes to.
            string url = ApiUrl.Combine(BaseURL, $"GetAttachment/{id}_thumb");
            HttpResponseMessage response = await GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStreamAsync();
            }
            return null;
        }

        /// <summary>
        /// A null attachment or empty Data returns false without sending any request; otherwise the
        /// result is true only for a success status.
        /// </summary>
        public async Task<bool> SaveAttachment(Attachment a)
        {
            if (a == null) return false;
            if (a.Data == null || a.Data.Length == 0) return false;
            string url = ApiUrl.Combine(BaseURL, $"SaveAttachment/{a.Id}");

            using (var ms = new MemoryStream(a.Data))
            {
                var response = await PostStreamAsync(url, ms, "application/octet-stream");
                return response.IsSuccessStatusCode;
            }
        }

        public async Task<bool> SaveThumbnail(Attachment a)
        {
            if (a == null) return false;
            if (a.Thumbnail == null || a.Thumbnail.Length == 0) return false;
            string url = ApiUrl.Combine(BaseURL, $"SaveAttachment/{a.Id}_thumb");

            using (var ms = new MemoryStream(a.Thumbnail))
            {
                var response = await PostStreamAsync(url, ms, "application/octet-stream");
                return response.IsSuccessStatusCode;
            }
        }


        /// <summary>
        /// Replaces only the value that Locator returns; the base class was given the constructor's
        /// locator separately.
        /// </summary>
        public void SetLocator(ILocator locator)
        {
            _loc = locator;
        }
    }
}
