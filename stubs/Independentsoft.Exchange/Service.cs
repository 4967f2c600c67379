// Stand-in for the EWS client library Independentsoft.Exchange (its Service class) together with
// a plain stand-in for the Exchange server: the server is a folder tree on this machine, reached
// when the service URL is a file:// URL (layout in stubs/README.md). Any other URL has no server
// here, and every request fails with a WebException as an unreachable server's does.
namespace Independentsoft.Exchange
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    using MimeKit;

    /// <summary>
    /// Session with an Exchange server
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Folder of the archives below the root
        /// </summary>
        private const string cArchives = "Archives";

        /// <summary>
        /// Folder of the public folders below the root
        /// </summary>
        private const string cPublicFolders = "Public Folders";

        /// <summary>
        /// Item class by file extension; any other extension is a document
        /// </summary>
        private static readonly Dictionary<string, string> ItemClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".eml", "IPM.Note" },
            { ".ics", "IPM.Appointment" },
            { ".vcf", "IPM.Contact" },
            { ".task", "IPM.Task" },
            { ".txt", "IPM.StickyNote" },
        };

        private readonly ICredentials m_Credentials;

        public Service(string pUrl, ICredentials pCredentials)
        {
            this.Url = pUrl;
            this.m_Credentials = pCredentials;
        }

        public string Url { get; set; }

        /// <summary>
        /// This stub only stores Timeout and no request reads it, whereas the library applies it as
        /// the timeout of each request.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// No request in this stub reads RequestServerVersion, whereas the library sends it as the
        /// schema version of each request.
        /// </summary>
        public RequestServerVersion RequestServerVersion { get; set; }

        public Identity ExchangeImpersonation { get; set; }

        public FindFolderResponse FindFolder(StandardFolder pStandardFolder)
        {
            return this.FindFolder(new StandardFolderId(pStandardFolder), null, null);
        }

        public FindFolderResponse FindFolder(FolderId pParentFolderId, IList<PropertyPath> pPropertyPaths)
        {
            return this.FindFolder(pParentFolderId, pPropertyPaths, null);
        }

        public FindFolderResponse FindFolder(FolderId pParentFolderId, IndexedPageView pView)
        {
            return this.FindFolder(pParentFolderId, null, pView);
        }

        public FindFolderResponse FindFolder(FolderId pParentFolderId, IList<PropertyPath> pPropertyPaths, IndexedPageView pView)
        {
            var response = new FindFolderResponse();
            response.Folders = Page(this.ToDirectory(pParentFolderId).GetDirectories(), pView, response).Select(this.ToFolder).ToList();
            return response;
        }

        public FindItemResponse FindItem(FolderId pParentFolderId, IndexedPageView pView)
        {
            return this.FindItem(pParentFolderId, null, pView);
        }

        public FindItemResponse FindItem(FolderId pParentFolderId, IList<PropertyPath> pPropertyPaths, IndexedPageView pView)
        {
            var response = new FindItemResponse();
            response.Items = Page(this.ToDirectory(pParentFolderId).GetFiles(), pView, response).Select(file => this.ToItem(file, LoadMime(file), new Item())).ToList();
            return response;
        }

        public Folder GetFolder(StandardFolder pStandardFolder)
        {
            return this.GetFolder(new StandardFolderId(pStandardFolder));
        }

        public Folder GetFolder(FolderId pFolderId)
        {
            return this.ToFolder(this.ToDirectory(pFolderId));
        }

        public Message GetMessage(ItemId pItemId)
        {
            return this.GetMessage(pItemId, null);
        }

        public Message GetMessage(ItemId pItemId, IList<PropertyPath> pPropertyPaths)
        {
            var file = new FileInfo(Path.Combine(this.GetRoot().FullName, pItemId.Id));
            if (!file.Exists)
            {
                throw new ServiceRequestException("ErrorItemNotFound", "The item " + pItemId.Id + " does not exist.");
            }

            var mime = LoadMime(file);
            var message = (Message)this.ToItem(file, mime, new Message());
            message.Attachments = new List<AttachmentInfo>();
            if (mime != null)
            {
                var from = mime.From.Mailboxes.FirstOrDefault();
                if (from != null)
                {
                    message.Sender = new Mailbox(from.Address) { Name = from.Name };
                }

                foreach (var attachment in mime.Attachments)
                {
                    message.Attachments.Add(new AttachmentInfo { Size = DecodedSize(attachment) });
                }
            }

            return message;
        }

        /// <summary>
        /// Entries in name order; with a view those from its offset on, at most its number
        /// </summary>
        private static IEnumerable<T> Page<T>(T[] pEntries, IndexedPageView pView, FindResponse pResponse)
            where T : FileSystemInfo
        {
            Array.Sort(pEntries, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            int offset = pView == null ? 0 : Math.Min(pView.Offset, pEntries.Length);
            int count = pView == null ? pEntries.Length - offset : Math.Min(pView.MaxEntriesReturned, pEntries.Length - offset);
            pResponse.IndexedPagingOffset = offset + count;
            pResponse.TotalItemsInView = pEntries.Length;
            pResponse.IncludesLastItemInRange = offset + count == pEntries.Length;
            // Every answer from this stub carries the same fixed version, whereas with the library
            // ServerVersionInfo describes the server that actually answered.
            pResponse.ServerVersionInfo = new ServerVersionInfo { MajorVersion = 15, MinorVersion = 0, MajorBuildNumber = 1497 };
            return pEntries.Skip(offset).Take(count);
        }

        /// <summary>
        /// The parsed mail of an .eml file; null for any other file
        /// </summary>
        private static MimeMessage LoadMime(FileInfo pFile)
        {
            return string.Equals(pFile.Extension, ".eml", StringComparison.OrdinalIgnoreCase) ? MimeMessage.Load(pFile.FullName) : null;
        }

        private static long DecodedSize(MimeEntity pAttachment)
        {
            using (var stream = new MemoryStream())
            {
                var part = pAttachment as MimePart;
                if (part != null)
                {
                    part.Content.DecodeTo(stream);
                }
                else
                {
                    pAttachment.WriteTo(stream);
                }

                return stream.Length;
            }
        }

        private static EffectiveRights ToRights(FileSystemInfo pEntry)
        {
            bool writable = !pEntry.Attributes.HasFlag(FileAttributes.ReadOnly);
            return new EffectiveRights { Read = true, Modify = writable, Delete = writable };
        }

        /// <summary>
        /// The root of the folder tree; a URL that is no file:// URL reaches no server
        /// </summary>
        private DirectoryInfo GetRoot()
        {
            Uri url;
            if (!Uri.TryCreate(this.Url, UriKind.Absolute, out url) || !url.IsFile)
            {
                throw new WebException("No Exchange server answers at " + this.Url, WebExceptionStatus.ConnectFailure);
            }

            return new DirectoryInfo(url.LocalPath);
        }

        private string GetId(FileSystemInfo pEntry)
        {
            return pEntry.FullName.Substring(this.GetRoot().FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
        }

        private DirectoryInfo ToDirectory(FolderId pFolderId)
        {
            string root = this.GetRoot().FullName;
            var standardFolderId = pFolderId as StandardFolderId;
            if (standardFolderId == null)
            {
                return Existing(Path.Combine(root, pFolderId.Id), "ErrorItemNotFound");
            }

            if (standardFolderId.StandardFolder == StandardFolder.PublicFoldersRoot)
            {
                return Existing(Path.Combine(root, cPublicFolders), "ErrorNoPublicFolderReplicaAvailable");
            }

            string address = standardFolderId.Mailbox != null ? standardFolderId.Mailbox.EmailAddress : this.GetUserAddress();
            var mailbox = Existing(string.IsNullOrEmpty(address) ? null : Path.Combine(root, address), "ErrorNonExistentMailbox");
            switch (standardFolderId.StandardFolder)
            {
                case StandardFolder.Archive:
                case StandardFolder.ArchiveMsgFolderRoot:
                    return Existing(Path.Combine(root, cArchives, address), "ErrorFolderNotFound");
                default:
                    return mailbox;
            }
        }

        /// <summary>
        /// The user the service acts for: the impersonated one, else the credential's user
        /// </summary>
        private string GetUserAddress()
        {
            if (this.ExchangeImpersonation != null)
            {
                return this.ExchangeImpersonation.Address;
            }

            var credential = this.m_Credentials == null ? null : this.m_Credentials.GetCredential(new Uri(this.Url), "Basic");
            return credential == null ? null : credential.UserName;
        }

        private static DirectoryInfo Existing(string pPath, string pResponseCode)
        {
            if (pPath == null || !Directory.Exists(pPath))
            {
                throw new ServiceRequestException(pResponseCode, "The folder " + pPath + " does not exist.");
            }

            return new DirectoryInfo(pPath);
        }

        private Folder ToFolder(DirectoryInfo pDirectory)
        {
            return new Folder
            {
                FolderId = new FolderId(this.GetId(pDirectory)),
                DisplayName = pDirectory.Name,
                IsHidden = pDirectory.Attributes.HasFlag(FileAttributes.Hidden),
                LastModifiedTime = pDirectory.LastWriteTime,
                CreationTime = pDirectory.CreationTime,
                EffectiveRights = ToRights(pDirectory),
            };
        }

        private Item ToItem(FileInfo pFile, MimeMessage pMime, Item pItem)
        {
            string itemClass;
            pItem.ItemId = new ItemId(this.GetId(pFile));
            pItem.Subject = Path.GetFileNameWithoutExtension(pFile.Name);
            pItem.ItemClass = ItemClasses.TryGetValue(pFile.Extension, out itemClass) ? itemClass : "IPM.Document";
            pItem.Size = pFile.Length;
            pItem.IsHidden = pFile.Attributes.HasFlag(FileAttributes.Hidden);
            pItem.HasAttachments = pMime != null && pMime.Attachments.Any();
            pItem.LastModifiedTime = pFile.LastWriteTime;
            pItem.CreatedTime = pFile.CreationTime;
            pItem.EffectiveRights = ToRights(pFile);
            return pItem;
        }
    }
}
