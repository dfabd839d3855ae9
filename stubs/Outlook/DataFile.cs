// Stand-in for Outlook, used where there is no Outlook: a store, its folders, mails, recipients and attachments,
// read from a stand-in data file (XML; the README gives its form). Compiled in on non-Windows builds only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    internal class StandInStore : Store
    {
        private readonly StandInFolder _rootFolder;

        public StandInStore(string filePath, string storeId)
        {
            XElement root;
            try
            {
                root = XDocument.Load(filePath).Root;
            }
            catch (XmlException)
            {
                root = null;
            }
            if (root?.Name != "store")
            {
                throw new COMException($"{filePath} is not an Outlook data file.");
            }
            FilePath = filePath;
            StoreID = storeId;
            _rootFolder = new StandInFolder(root, this);
        }

        public string FilePath { get; }

        public string StoreID { get; }

        internal List<StandInMail> Mails { get; } = new List<StandInMail>();

        public MAPIFolder GetRootFolder() => _rootFolder;
    }

    internal class StandInFolder : MAPIFolder
    {
        private readonly StandInStore _store;
        private readonly StandInCollection<object> _items;
        private readonly StandInCollection<MAPIFolder> _folders;

        public StandInFolder(XElement folder, StandInStore store)
        {
            _store = store;
            Name = (string)folder.Attribute("name");
            _folders = new StandInCollection<MAPIFolder>(folder.Elements("folder").Select(child => new StandInFolder(child, store)));
            _items = new StandInCollection<object>(folder.Elements("mail").Select(mail => new StandInMail(mail, this, store)));
        }

        public string Name { get; }

        public string StoreID => _store.StoreID;

        public Items Items => _items;

        public Folders Folders => _folders;
    }

    internal class StandInMail : MailItem
    {
        private readonly StandInCollection<Attachment> _attachments;
        private readonly StandInRecipients _recipients;

        public StandInMail(XElement mail, StandInFolder folder, StandInStore store)
        {
            store.Mails.Add(this);
            // Entry IDs here are the mail's 1-based position among all mails read from this store,
            // unlike Outlook's long hexadecimal entry IDs.
            EntryID = store.Mails.Count.ToString();
            Parent = folder;
            Subject = (string)mail.Attribute("subject");
            SenderName = (string)mail.Attribute("senderName");
            SenderEmailAddress = (string)mail.Attribute("senderEmail");
            ReceivedTime = (DateTime?)mail.Attribute("received") ?? default(DateTime);
            SentOn = (DateTime?)mail.Attribute("sent") ?? default(DateTime);
            HTMLBody = (string)mail.Element("html") ?? "";
            _recipients = new StandInRecipients(mail.Elements("recipient").Select(recipient => new StandInRecipient((string)recipient.Attribute("address"))));
            _attachments = new StandInCollection<Attachment>(mail.Elements("attachment").Select(attachment => new StandInAttachment(attachment)));
        }

        /// <summary>
        /// This and the other mail properties are read-only in this stub, whereas Outlook's
        /// MailItem lets them be set.
        /// </summary>
        public string Subject { get; }

        public string SenderName { get; }

        public string SenderEmailAddress { get; }

        public DateTime SentOn { get; }

        public DateTime ReceivedTime { get; }

        public string EntryID { get; }

        public dynamic Parent { get; }

        public string HTMLBody { get; }

        public Attachments Attachments => _attachments;

        public Recipients Recipients => _recipients;

        /// <summary>
        /// This stub ignores Type and always writes a .msg file through MsgKit, while Outlook's
        /// SaveAs chooses the saved format from Type.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            using (var message = new MsgKit.Email(new MsgKit.Sender(SenderEmailAddress, SenderName), Subject))
            {
                foreach (Recipient recipient in _recipients)
                {
                    message.Recipients.AddTo(recipient.Address);
                }
                message.BodyHtml = HTMLBody;
                message.SentOn = SentOn;
                foreach (StandInAttachment attachment in _attachments)
                {
                    message.Attachments.Add(new MemoryStream(attachment.Content), attachment.FileName, -1, attachment.ContentId != null, attachment.ContentId ?? "");
                }
                message.Save(Path);
            }
        }
    }

    internal class StandInRecipient : Recipient
    {
        public StandInRecipient(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    internal class StandInAttachment : Attachment
    {
        private const string ContentIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        public StandInAttachment(XElement attachment)
        {
            FileName = (string)attachment.Attribute("fileName");
            ContentId = (string)attachment.Attribute("contentId");
            Content = Convert.FromBase64String(attachment.Value);
            var properties = new Dictionary<string, object>();
            if (ContentId != null)
            {
                properties[ContentIdProperty] = ContentId;
            }
            PropertyAccessor = new StandInPropertyAccessor(properties);
        }

        public string FileName { get; }

        public string ContentId { get; }

        public byte[] Content { get; }

        public PropertyAccessor PropertyAccessor { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    internal class StandInPropertyAccessor : PropertyAccessor
    {
        private readonly Dictionary<string, object> _properties;

        public StandInPropertyAccessor(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object GetProperty(string SchemaName)
        {
            if (!_properties.TryGetValue(SchemaName, out object value))
            {
                throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.");
            }
            return value;
        }
    }

    internal class StandInCollection<T> : List<T>, Stores, Items, Folders, Attachments
    {
        public StandInCollection(IEnumerable<T> items) : base(items)
        {
        }
    }

    internal class StandInRecipients : StandInCollection<Recipient>, Recipients
    {
        public StandInRecipients(IEnumerable<Recipient> recipients) : base(recipients)
        {
        }

        // Outlook's collections count from 1.
        public Recipient this[object Index] => base[(int)Index - 1];
    }
}
