using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace PSTInsight
{
    /// <summary>
    /// Represents an email attachment in the PSTInsight application.
    /// </summary>
    public class AttachmentItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentItem"/> class.
        /// </summary>
        /// <param name="attachment">The Outlook Attachment object.</param>
        public AttachmentItem(Attachment attachment)
        {
            // Kept as a live COM reference so PstService.SaveAttachment can write the file out
            // later.
            Attachment = attachment;
            try
            {
                FileName = attachment.FileName;
            }
            catch (COMException)
            {
                // A name that cannot be read becomes "Unknown" instead of making the whole
                // attachment fail.
                FileName = "Unknown";
            }
            ContentId = GetAttachmentContentId(attachment);
        }

        /// <summary>
        /// Retrieves the content ID of an attachment.
        /// </summary>
        /// <param name="attachment">The attachment to retrieve the content ID from.</param>
        /// <returns>The content ID of the attachment, or null if not available.</returns>
        private string GetAttachmentContentId(Attachment attachment)
        {
            try
            {
                // Schema name of a MAPI string property. Its value is matched against cid: image
                // sources, and a non-string result becomes null through as.
                return attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string;
            }
            catch (Exception)
            {
                // Any failure, including an attachment that lacks the property, yields null, so a
                // null ContentId means there is no content ID.
                return null;
            }
        }

        /// <summary>
        /// Gets the underlying Outlook Attachment object.
        /// </summary>
        public Attachment Attachment { get; }

        /// <summary>
        /// Gets the file name of the attachment.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the content ID of the attachment, if available.
        /// </summary>
        public string ContentId { get; }
    }
}
