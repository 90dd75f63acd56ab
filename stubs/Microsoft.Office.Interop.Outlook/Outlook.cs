// Stand-in for Outlook (Microsoft.Office.Interop.Outlook). Outlook is a host program that this machine
// lacks, so this is a plain Outlook with the members the projects call. Its mail store is the folder
// the run names in OUTLOOK_STANDIN_DIR: accounts.txt there lists the profile's accounts (one SMTP
// address a line, the first is the current user); each account is a folder holding the mail folders,
// each mail an .eml file named after its EntryID. Send() files the mail under "Gesendete Elemente" of
// the sending account, Save() and Display() under "Entwürfe"; Delete() moves a mail to "Gelöschte
// Elemente" and deletes it from there; with OUTLOOK_STANDIN_NEW_ID_ON_MOVE set, the move gives the mail
// a new EntryID, as stores do that change it on a move. Without that folder Outlook counts as not installed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5, olFolderInbox = 6, olFolderDrafts = 16 }

    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ApplicationEvents_11_MAPILogonCompleteEventHandler();

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;
        event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;
    }

    public abstract class Application
    {
        internal const string Inbox = "Posteingang", Sent = "Gesendete Elemente", Drafts = "Entwürfe", Deleted = "Gelöschte Elemente";

        internal string Root { get; }
        internal List<string> AccountAddresses { get; }
        private NameSpace _session;

        protected Application()
        {
            Root = Environment.GetEnvironmentVariable("OUTLOOK_STANDIN_DIR");
            if (string.IsNullOrEmpty(Root) || !Directory.Exists(Root))
            {
                throw new COMException("Klasse nicht registriert (0x80040154 (REGDB_E_CLASSNOTREG))", unchecked((int)0x80040154));
            }
            var accounts = Path.Combine(Root, "accounts.txt");
            AccountAddresses = File.Exists(accounts)
                ? File.ReadAllLines(accounts).Select(l => l.Trim()).Where(l => l.Length > 0).ToList()
                : new List<string>();
        }

        public string DefaultProfileName => AccountAddresses.Count > 0 ? "Outlook" : "";
        public NameSpace Session => _session ?? (_session = new NameSpace(this));
        public NameSpace GetNamespace(string type) => Session;
        public object CreateItem(OlItemType itemType) => new MailItem(this, null);
        public abstract void Quit();
    }

    public class ApplicationClass : Application, ApplicationEvents_11_Event
    {
        private ApplicationEvents_11_QuitEventHandler _quit;
        private ApplicationEvents_11_MAPILogonCompleteEventHandler _logonComplete;

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit { add => _quit += value; remove => _quit -= value; }
        event ApplicationEvents_11_MAPILogonCompleteEventHandler ApplicationEvents_11_Event.MAPILogonComplete { add => _logonComplete += value; remove => _logonComplete -= value; }

        public override void Quit() => _quit?.Invoke();
        internal void RaiseLogonComplete() => _logonComplete?.Invoke();
    }

    public class _NameSpace
    {
        internal readonly Application App;
        private bool _loggedOn;

        internal _NameSpace(Application app) { App = app; }

        public void Logon(object profile = null, object password = null, object showDialog = null, object newSession = null)
        {
            foreach (var address in App.AccountAddresses)
            {
                foreach (var name in new[] { Application.Inbox, Application.Sent, Application.Drafts, Application.Deleted })
                {
                    Directory.CreateDirectory(Path.Combine(App.Root, address, name));
                }
            }
            _loggedOn = true;
            (App as ApplicationClass)?.RaiseLogonComplete();
        }

        public void Logoff() { _loggedOn = false; }

        public Accounts Accounts => new Accounts(App.AccountAddresses.Select(a => new Account(App, a)));

        public Folders Folders => new Folders(App.AccountAddresses.Where(a => Directory.Exists(Path.Combine(App.Root, a)))
            .Select(a => new Folder(App, Path.Combine(App.Root, a))));

        public Recipient CurrentUser => App.AccountAddresses.Count == 0 ? null : new Recipient(App.AccountAddresses[0]);

        public Store DefaultStore => new Store { DisplayName = App.AccountAddresses.FirstOrDefault() ?? "" };

        /// <summary>A profile without an account has no mail folders.</summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            if (App.AccountAddresses.Count == 0)
            {
                return null;
            }
            var name = folder == OlDefaultFolders.olFolderInbox ? Application.Inbox
                : folder == OlDefaultFolders.olFolderSentMail ? Application.Sent
                : folder == OlDefaultFolders.olFolderDrafts ? Application.Drafts : Application.Deleted;
            return new Folder(App, Path.Combine(App.Root, App.AccountAddresses[0], name));
        }

        public object GetItemFromID(string entryIDItem, object entryIDStore = null)
        {
            var file = Directory.GetFiles(App.Root, entryIDItem + ".eml", SearchOption.AllDirectories).FirstOrDefault();
            if (file == null)
            {
                throw new COMException("Der Vorgang ist fehlgeschlagen. Ein Objekt wurde nicht gefunden.");
            }
            return new MailItem(App, file);
        }
    }

    public class NameSpace : _NameSpace
    {
        internal NameSpace(Application app) : base(app) { }
    }

    public class Store
    {
        public string DisplayName { get; set; }
    }

    public class Accounts : IEnumerable
    {
        private readonly List<Account> _accounts;
        internal Accounts(IEnumerable<Account> accounts) { _accounts = accounts.ToList(); }
        public int Count => _accounts.Count;
        public IEnumerator GetEnumerator() => _accounts.GetEnumerator();
    }

    public class Account
    {
        internal Account(Application app, string address)
        {
            Application = app;
            SmtpAddress = address;
        }

        public Application Application { get; }
        public string SmtpAddress { get; }
        public string DisplayName => SmtpAddress;
        public Recipient CurrentUser => new Recipient(SmtpAddress);
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string Type { get; set; } = "SMTP";

        /// <summary>The stand-in's accounts are SMTP accounts, so there is no Exchange user.</summary>
        public ExchangeUser GetExchangeUser() => null;
    }

    public class PropertyAccessor
    {
        internal const string SmtpAddressTag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        internal const string AttachDataTag = "http://schemas.microsoft.com/mapi/proptag/0x37010102";
        internal const string ContentIdTag = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object GetProperty(string schemaName)
        {
            if (!Values.TryGetValue(schemaName, out var value))
            {
                throw new COMException("Die Eigenschaft \"" + schemaName + "\" ist unbekannt oder kann nicht gefunden werden.");
            }
            return value;
        }

        public void SetProperty(string schemaName, object value) { Values[schemaName] = value; }
    }

    public class Recipient
    {
        internal Recipient(string text)
        {
            Name = text;
            PropertyAccessor = new PropertyAccessor();
            Resolve();
        }

        public string Name { get; internal set; }
        public string Address { get; private set; }
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public bool Resolved { get; private set; }
        public PropertyAccessor PropertyAccessor { get; }
        public AddressEntry AddressEntry => new AddressEntry { Address = Address, Name = Name };

        public bool Resolve()
        {
            if (MailboxAddress.TryParse(Name, out var mailbox) && mailbox.Address.Contains("@"))
            {
                Address = mailbox.Address;
                Name = string.IsNullOrEmpty(mailbox.Name) ? mailbox.Address : mailbox.Name;
                PropertyAccessor.SetProperty(PropertyAccessor.SmtpAddressTag, Address);
                Resolved = true;
            }
            return Resolved;
        }
    }

    public class Recipients : IEnumerable
    {
        internal readonly List<Recipient> Items = new List<Recipient>();
        public int Count => Items.Count;
        public Recipient Add(string name)
        {
            var recipient = new Recipient(name);
            Items.Add(recipient);
            return recipient;
        }
        public bool ResolveAll() => Items.All(r => r.Resolved || r.Resolve());
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Attachment
    {
        internal Attachment(string displayName, string fileName, byte[] data)
        {
            DisplayName = displayName;
            FileName = fileName;
            PropertyAccessor = new PropertyAccessor();
            PropertyAccessor.SetProperty(PropertyAccessor.AttachDataTag, data);
        }

        public string DisplayName { get; }
        public string FileName { get; }
        public int Size => Data.Length;
        public OlAttachmentType Type { get; internal set; } = OlAttachmentType.olByValue;
        public PropertyAccessor PropertyAccessor { get; }
        internal byte[] Data => (byte[])PropertyAccessor.GetProperty(PropertyAccessor.AttachDataTag);
        public void SaveAsFile(string path) => File.WriteAllBytes(path, Data);
    }

    public class Attachments : IEnumerable
    {
        internal readonly List<Attachment> Items = new List<Attachment>();
        public int Count => Items.Count;

        public Attachment Add(object source, object type = null, object position = null, object displayName = null)
        {
            var path = (string)source;
            var attachment = new Attachment(displayName as string ?? Path.GetFileName(path), Path.GetFileName(path), File.ReadAllBytes(path));
            if (type is OlAttachmentType attachmentType)
            {
                attachment.Type = attachmentType;
            }
            Items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class MailItem
    {
        private readonly Application _app;
        private string _file;

        internal MailItem(Application app, string file)
        {
            _app = app;
            _file = file;
            EntryID = file == null ? Guid.NewGuid().ToString("N") : Path.GetFileNameWithoutExtension(file);
            if (file != null)
            {
                Load(MimeMessage.Load(file));
            }
        }

        public string EntryID { get; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public Recipients ReplyRecipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();
        public AddressEntry Sender { get; set; }
        public Account SendUsingAccount { get; set; }
        public string SenderEmailType => "SMTP";
        public string SenderEmailAddress { get; private set; }
        public string SenderName { get; private set; }
        public DateTime ReceivedTime { get; private set; }
        public bool Saved { get; private set; }

        public void Send()
        {
            Store(Application.Sent);
        }

        public void Save()
        {
            Store(Application.Drafts);
            Saved = true;
        }

        /// <summary>The stand-in has no window: the displayed mail stays a draft.</summary>
        public void Display(object modal = null)
        {
            Save();
        }

        public void Delete()
        {
            if (_file == null)
            {
                return;
            }
            var folder = Path.GetDirectoryName(_file);
            if (Path.GetFileName(folder) == Application.Deleted)
            {
                File.Delete(_file);
                return;
            }
            var name = Environment.GetEnvironmentVariable("OUTLOOK_STANDIN_NEW_ID_ON_MOVE") == null ? Path.GetFileName(_file) : Guid.NewGuid().ToString("N") + ".eml";
            var target = Path.Combine(Path.GetDirectoryName(folder), Application.Deleted, name);
            File.Move(_file, target);
            _file = target;
        }

        private string FromAddress => SendUsingAccount?.SmtpAddress ?? Sender?.Address ?? _app.AccountAddresses.FirstOrDefault();

        private void Store(string folderName)
        {
            var from = FromAddress;
            if (from == null)
            {
                throw new COMException("Fehler beim Ausführen der Operation. (0x80040056)", unchecked((int)0x80040056));
            }
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(from == Sender?.Address ? Sender.Name : null, from));
            AddList(message.To, To, OlMailRecipientType.olTo);
            AddList(message.Cc, CC, OlMailRecipientType.olCC);
            AddList(message.Bcc, BCC, OlMailRecipientType.olBCC);
            foreach (Recipient reply in ReplyRecipients)
            {
                message.ReplyTo.Add(new MailboxAddress(reply.Name, reply.Address ?? reply.Name));
            }
            message.Subject = Subject ?? "";
            message.Date = DateTimeOffset.Now;
            var builder = new BodyBuilder { TextBody = Body };
            if (BodyFormat == OlBodyFormat.olFormatHTML)
            {
                builder.HtmlBody = HTMLBody;
            }
            foreach (Attachment attachment in Attachments)
            {
                var part = attachment.Type == OlAttachmentType.olEmbeddeditem
                    ? builder.LinkedResources.Add(attachment.FileName, attachment.Data)
                    : builder.Attachments.Add(attachment.DisplayName, attachment.Data);
                if (attachment.PropertyAccessor.Values.TryGetValue(PropertyAccessor.ContentIdTag, out var contentId))
                {
                    part.ContentId = (string)contentId;
                }
            }
            message.Body = builder.ToMessageBody();
            var folder = Path.Combine(_app.Root, from, folderName);
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, EntryID + ".eml");
            message.WriteTo(_file);
        }

        private void AddList(InternetAddressList list, string addresses, OlMailRecipientType type)
        {
            var texts = (addresses ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            texts.AddRange(Recipients.Items.Where(r => r.Type == (int)type).Select(r => r.Resolved ? r.Address : r.Name));
            foreach (var text in texts)
            {
                if (!MailboxAddress.TryParse(text, out var mailbox))
                {
                    throw new COMException("Outlook erkennt mindestens einen Namen nicht.");
                }
                list.Add(mailbox);
            }
        }

        private void Load(MimeMessage message)
        {
            var sender = message.From.Mailboxes.FirstOrDefault();
            SenderEmailAddress = sender?.Address;
            SenderName = string.IsNullOrEmpty(sender?.Name) ? sender?.Address : sender.Name;
            ReceivedTime = message.Date.LocalDateTime;
            Subject = message.Subject;
            Body = message.TextBody;
            HTMLBody = message.HtmlBody;
            BodyFormat = HTMLBody != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
            AddRecipients(message.To, OlMailRecipientType.olTo);
            AddRecipients(message.Cc, OlMailRecipientType.olCC);
            AddRecipients(message.Bcc, OlMailRecipientType.olBCC);
            foreach (var part in message.Attachments.OfType<MimePart>())
            {
                using (var stream = new MemoryStream())
                {
                    part.Content.DecodeTo(stream);
                    Attachments.Items.Add(new Attachment(part.FileName, part.FileName, stream.ToArray()));
                }
            }
            Saved = true;
        }

        private void AddRecipients(InternetAddressList list, OlMailRecipientType type)
        {
            foreach (var mailbox in list.Mailboxes)
            {
                Recipients.Add(mailbox.ToString()).Type = (int)type;
            }
        }
    }

    public class MAPIFolder
    {
        internal readonly Application App;
        internal readonly string Path;

        internal MAPIFolder(Application app, string path)
        {
            App = app;
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        /// <summary>"\\account\Posteingang", as Outlook shows a folder's path.</summary>
        public string FullFolderPath => "\\\\" + Path.Substring(App.Root.TrimEnd('/').Length + 1).Replace('/', '\\');

        public Folders Folders => new Folders(Directory.GetDirectories(Path).OrderBy(d => d, StringComparer.Ordinal).Select(d => new Folder(App, d)));

        public Items Items => new Items(Directory.GetFiles(Path, "*.eml").OrderBy(File.GetLastWriteTimeUtc).Select(f => new MailItem(App, f)));
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Application app, string path) : base(app, path) { }
    }

    public class Folders : IEnumerable
    {
        private readonly List<Folder> _folders;
        internal Folders(IEnumerable<Folder> folders) { _folders = folders.ToList(); }
        public int Count => _folders.Count;
        public IEnumerator GetEnumerator() => _folders.GetEnumerator();
    }

    /// <summary>Outlook's item lists count from 1.</summary>
    public class Items : IEnumerable
    {
        private readonly List<MailItem> _items;
        internal Items(IEnumerable<MailItem> items) { _items = items.ToList(); }
        public int Count => _items.Count;
        public object this[object index] => _items[(int)index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
