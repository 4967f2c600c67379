// Stand-in for the EWS client library Independentsoft.Exchange, which no package registry serves:
// the ids, views, folders, items and answers the project reads, with only the members it calls.
// Service.cs holds the requests and the stand-in server behind them.
namespace Independentsoft.Exchange
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Well-known folders of a mailbox, of its archive, and of the public folders
    /// </summary>
    public enum StandardFolder
    {
        None,
        Root,
        MailboxRoot,
        MsgFolderRoot,
        Archive,
        ArchiveMsgFolderRoot,
        PublicFoldersRoot,
    }

    /// <summary>
    /// Request schema versions
    /// </summary>
    public enum RequestServerVersion
    {
        Exchange2007,
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
    }

    /// <summary>
    /// Where the offset of a paged view counts from
    /// </summary>
    public enum IndexBasePoint
    {
        Beginning,
    }

    /// <summary>
    /// Mailbox by its SMTP address
    /// </summary>
    public class Mailbox
    {
        public Mailbox(string pEmailAddress)
        {
            this.EmailAddress = pEmailAddress;
        }

        public string EmailAddress { get; private set; }

        public string Name { get; internal set; }
    }

    /// <summary>
    /// User a request acts for (impersonation)
    /// </summary>
    public class Identity
    {
        public Identity(string pAddress)
        {
            this.Address = pAddress;
        }

        public string Address { get; private set; }
    }

    /// <summary>
    /// Folder by its id
    /// </summary>
    public class FolderId
    {
        public FolderId(string pId)
        {
            this.Id = pId;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// Well-known folder of a mailbox; without a mailbox, of the user's own
    /// </summary>
    public class StandardFolderId : FolderId
    {
        public StandardFolderId(StandardFolder pStandardFolder, Mailbox pMailbox = null)
            : base(null)
        {
            this.StandardFolder = pStandardFolder;
            this.Mailbox = pMailbox;
        }

        public StandardFolder StandardFolder { get; private set; }

        public Mailbox Mailbox { get; private set; }
    }

    /// <summary>
    /// Item by its id
    /// </summary>
    public class ItemId
    {
        public ItemId(string pId)
        {
            this.Id = pId;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// Page of at most MaxEntriesReturned entries, starting at Offset
    /// </summary>
    public class IndexedPageView
    {
        public IndexedPageView(int pMaxEntriesReturned)
            : this(0, IndexBasePoint.Beginning, pMaxEntriesReturned)
        {
        }

        public IndexedPageView(int pOffset, IndexBasePoint pBasePoint, int pMaxEntriesReturned)
        {
            this.Offset = pOffset;
            this.MaxEntriesReturned = pMaxEntriesReturned;
        }

        public int Offset { get; private set; }

        public int MaxEntriesReturned { get; private set; }
    }

    /// <summary>
    /// Property a request asks for. The stand-in server answers with all the properties it knows.
    /// </summary>
    public class PropertyPath
    {
        internal PropertyPath(string pName)
        {
            this.Name = pName;
        }

        public string Name { get; private set; }

        internal static IList<PropertyPath> List(params string[] pNames)
        {
            return pNames.Select(name => new PropertyPath(name)).ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// Folder properties
    /// </summary>
    public static class FolderPropertyPath
    {
        public static readonly IList<PropertyPath> AllPropertyPaths = PropertyPath.List(
            "folder:FolderId", "folder:DisplayName", "folder:IsHidden", "folder:LastModifiedTime", "folder:CreationTime", "folder:EffectiveRights");
    }

    /// <summary>
    /// Item properties
    /// </summary>
    public static class ItemPropertyPath
    {
        public static readonly PropertyPath Attachments = new PropertyPath("item:Attachments");

        public static readonly IList<PropertyPath> AllPropertyPaths = PropertyPath.List(
            "item:ItemId", "item:Subject", "item:ItemClass", "item:Size", "item:IsHidden", "item:HasAttachments", "item:LastModifiedTime", "item:DateTimeCreated", "item:EffectiveRights");
    }

    /// <summary>
    /// Version of the server that answered
    /// </summary>
    public class ServerVersionInfo
    {
        public int MajorVersion { get; internal set; }

        public int MinorVersion { get; internal set; }

        public int MajorBuildNumber { get; internal set; }
    }

    /// <summary>
    /// What the user may do with a folder or item
    /// </summary>
    public class EffectiveRights
    {
        public bool Read { get; internal set; }

        public bool Modify { get; internal set; }

        public bool Delete { get; internal set; }
    }

    /// <summary>
    /// Mail folder
    /// </summary>
    public class Folder
    {
        public FolderId FolderId { get; internal set; }

        public string DisplayName { get; internal set; }

        public bool IsHidden { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }

        public DateTime CreationTime { get; internal set; }

        public EffectiveRights EffectiveRights { get; internal set; }
    }

    /// <summary>
    /// Item of a folder (mail, appointment, contact, ...)
    /// </summary>
    public class Item
    {
        public ItemId ItemId { get; internal set; }

        public string Subject { get; internal set; }

        public string ItemClass { get; internal set; }

        public long Size { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool HasAttachments { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }

        public DateTime CreatedTime { get; internal set; }

        public EffectiveRights EffectiveRights { get; internal set; }
    }

    /// <summary>
    /// Mail with its sender and attachments
    /// </summary>
    public class Message : Item
    {
        public Mailbox Sender { get; internal set; }

        public IList<AttachmentInfo> Attachments { get; internal set; }
    }

    /// <summary>
    /// Attachment of a mail
    /// </summary>
    public class AttachmentInfo
    {
        public long Size { get; internal set; }
    }

    /// <summary>
    /// Paging state of a find answer
    /// </summary>
    public abstract class FindResponse
    {
        public int IndexedPagingOffset { get; internal set; }

        public int TotalItemsInView { get; internal set; }

        public bool IncludesLastItemInRange { get; internal set; }

        public ServerVersionInfo ServerVersionInfo { get; internal set; }
    }

    /// <summary>
    /// Answer to FindFolder
    /// </summary>
    public class FindFolderResponse : FindResponse
    {
        public IList<Folder> Folders { get; internal set; }
    }

    /// <summary>
    /// Answer to FindItem
    /// </summary>
    public class FindItemResponse : FindResponse
    {
        public IList<Item> Items { get; internal set; }
    }

    /// <summary>
    /// A request the server answered with an error code
    /// </summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string pResponseCode, string pMessage)
            : base(pMessage)
        {
            this.ResponseCode = pResponseCode;
        }

        public string ResponseCode { get; private set; }
    }
}
