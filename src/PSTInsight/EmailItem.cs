using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace PSTInsight
{
    /// <summary>
    /// Represents an email item in the PSTInsight application.
    /// </summary>
    public class EmailItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the properties that raise PropertyChanged. Subject, SenderName,
        /// DateValue and IsSentItem are plain auto-properties and do not notify.
        /// </summary>
        private MailItem _email;
        private bool _isSelectedForExport;
        private string _from;
        private string _senderEmail;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailItem"/> class.
        /// </summary>
        /// <param name="email">The Outlook MailItem object.</param>
        /// <param name="isSentItemsFolder">Indicates whether the email is from the Sent Items folder.</param>
        public EmailItem(MailItem email, bool isSentItemsFolder)
        {
            // Every value is read from Outlook once, here. A COMException from these reads escapes
            // the constructor, and LoadEmailsAsync then skips the item.
            Email = email;
            Subject = email.Subject;
            SenderName = email.SenderName;
            // Sent mail is dated by when it went out and other mail by when it arrived. DateValue
            // also supplies the timestamp in exported file names.
            DateValue = isSentItemsFolder ? email.SentOn : email.ReceivedTime;
            HasAttachments = email.Attachments.Count > 0;
            Attachments = new ObservableCollection<AttachmentItem>();
            EntryID = email.EntryID;
            // Parent is the containing folder, read late-bound. Its StoreID, together with
            // EntryID, lets PstService reopen this mail through GetItemFromID.
            StoreID = email.Parent.StoreID;

            //Extra Attachments stuff
            foreach (Attachment attachment in email.Attachments)
            {
                // An attachment that throws COMException is left out while the rest still load.
                // HasAttachments comes from Count, so it can be true with a shorter list.
                try
                {
                    Attachments.Add(new AttachmentItem(attachment));
                }
                catch (COMException)
                {
                }
            }

            // Set SenderEmail based on whether it's a sent item or received item
            SenderEmail = isSentItemsFolder
                ? (email.Recipients.Count > 0 ? email.Recipients[1].Address : "No recipient")
                : email.SenderEmailAddress;

            // Set IsSentItem to determine whether to show "To" or "From"
            IsSentItem = isSentItemsFolder;
        }

        /// <summary>
        /// Event that is raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets or sets the underlying Outlook MailItem object.
        /// </summary>
        public MailItem Email
        {
            get { return _email; }
            set
            {
                // PropertyChanged is raised only when a different reference is assigned.
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        /// <summary>
        /// Gets or sets the subject of the email.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the name of the sender.
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Gets or sets the date of the email (either received time or sent time, depending on the folder).
        /// </summary>
        public DateTime DateValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether the email has attachments.
        /// </summary>
        public bool HasAttachments { get; }

        /// <summary>
        /// Gets the entry ID of the email in Outlook.
        /// </summary>
        public string EntryID { get; }

        /// <summary>
        /// Gets the store ID of the email in Outlook.
        /// </summary>
        public string StoreID { get; }

        /// <summary>
        /// Gets the collection of attachments associated with the email.
        /// </summary>
        public ObservableCollection<AttachmentItem> Attachments { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the email is selected for export.
        /// </summary>
        public bool IsSelectedForExport
        {
            get { return _isSelectedForExport; }
            set
            {
                // Setting the same value does not notify, so a two-way binding that writes it back
                // causes no further event.
                if (_isSelectedForExport != value)
                {
                    _isSelectedForExport = value;
                    OnPropertyChanged(nameof(IsSelectedForExport));
                }
            }
        }

        /// <summary>
        /// Gets or sets the "From" information for display.
        /// </summary>
        public string From
        {
            get { return _from; }
            set
            {
                // The comparison is ordinal, so going from null to an empty string still notifies.
                if (_from != value)
                {
                    _from = value;
                    OnPropertyChanged(nameof(From));
                }
            }
        }

        /// <summary>
        /// Gets or sets the email address of the sender or first recipient.
        /// </summary>
        public string SenderEmail
        {
            get { return _senderEmail; }
            set
            {
                if (_senderEmail != value)
                {
                    _senderEmail = value;
                    OnPropertyChanged(nameof(SenderEmail));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this email is a sent item.
        /// </summary>
        public bool IsSentItem { get; set; }
    }

}
