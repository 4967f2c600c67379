/*
 * Walks one Exchange folder as a hierarchical enumerator, first through its subfolders and then
 * through its items, fetching both in pages through the Independentsoft service. The constructor
 * makes the first requests, Next moves an index through the loaded page and asks for the next page
 * while the server reports more, and the Get and Is accessors read whichever folder or item that
 * index points at. m_FinishedFolders switches every accessor from folders to items.
 * GetChildHierarchicalEnumerator builds a new instance for the current subfolder on the same
 * service object, so impersonation set here also applies to the children. Each request's duration
 * and result count go to PagingHelper, which sets the page sizes used by later requests.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Net;

using Microsoft.Exchange.WebServices.Data;
using I = Independentsoft.Exchange;

using Cysaren.Enumerators;
using HierarchicalEnumeratorFlags = ExchangeEnumeratorProgram.HierarchicalEnumeratorFlags;
using ObjectClass = ExchangeEnumeratorProgram.ObjectClass;
using TElementType = ExchangeEnumeratorProgram.TElementType;

namespace Cysaren.Enumerators.Exchange
{
    /// <summary>
    /// Holds two paged result sets and one index into each; an index of -1 means Next has not yet
    /// reached that result set.
    /// </summary>
    public class MailBoxEnumerator : IHierarchicalEnumerator, ExchangeEnumeratorProgram.IHasElementType
    {
        /// <summary>
        /// Mailbox address used to build standard folder ids and to impersonate in the Root case;
        /// in a child it holds the parent's current folder display name and only appears in log
        /// text.
        /// </summary>
        private string m_Address;
        /// <summary>
        /// False while Next walks folders; set once by Next and cleared only by Reset, and every
        /// accessor branches on it.
        /// </summary>
        private bool m_FinishedFolders;
        private I.FindFolderResponse m_FolderResult;
        /// <summary>
        /// Starts at -1 so the first successful Next lands on index 0.
        /// </summary>
        private int m_FolderIndex = -1;
        private I.FindItemResponse m_ItemResult;
        private int m_ItemIndex = -1;
        private I.Folder m_ParentFolder;
        private I.Service m_Service;

        /// <summary>
        /// Path reported for every element here; a child receives this path plus the delimiter and
        /// the subfolder name.
        /// </summary>
        private string m_ParentPath;
        /// <summary>
        /// Source of the owner for every element, passed unchanged down to the children.
        /// </summary>
        private ObjectClass m_ParentObjectClass;
        private ServiceResponseException m_LastException;
        /// <summary>
        /// Folder whose contents are requested, fixed at construction and reused for every later
        /// page.
        /// </summary>
        private I.FolderId m_ParentFolderId;
        /// <summary>
        /// heoSidForOwner picks the owner value and heoLegacy picks the item display name.
        /// </summary>
        private HierarchicalEnumeratorFlags m_HierarchicalEnumeratorFlags;

        /// <summary>
        /// Picks the folder id and then branches on pFolderToEnumerate. Root and
        /// ArchiveMsgFolderRoot request only folders and return early, leaving m_ItemResult null.
        /// Any other value requests the first page of folders and then the first page of items.
        /// Handled response codes and web errors leave the matching result null, which Next treats
        /// as nothing to enumerate; unhandled codes propagate to the caller.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public MailBoxEnumerator(I.Folder pParentFolder, I.Service pService,
            HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags,
            string pParentPath, ObjectClass pParentObjectClass, string pAddress, I.StandardFolder pFolderToEnumerate)
        {            
            m_ParentFolder = pParentFolder;
            m_Address = pAddress;
            m_Service = pService;
            m_HierarchicalEnumeratorFlags = pHierarchicalEnumeratorFlags;
            m_ParentPath = pParentPath;
            m_ParentObjectClass = pParentObjectClass;
            // None is the child case: the passed folder itself is enumerated. Any other value
            // names a well-known folder in the mailbox of m_Address.
            if (pFolderToEnumerate == I.StandardFolder.None)
            {
                m_ParentFolderId = m_ParentFolder.FolderId;
            }
            else
            {
                m_ParentFolderId = new I.StandardFolderId(pFolderToEnumerate, new I.Mailbox(m_Address));
            }

            // The Root request passes no IndexedPageView and reports no timing to PagingHelper.
            if (pFolderToEnumerate == I.StandardFolder.Root)
            {
                try
                {
                    m_FolderResult = m_Service.FindFolder(m_ParentFolderId, Constants.FolderPropertyPaths);
                }
                catch (I.ServiceRequestException e)
                {
                    switch(e.ResponseCode)
                    {
                        // Ends silently with m_FolderResult null, which sends control into the
                        // impersonation retry below.
                        case "ErrorItemNotFound":
                            break;
                        case "ErrorNonExistentMailbox":
                            Helper.Log("Cannot get Folders for address " + pAddress +
                                       ". Mailbox does not exist for this address.");
                            break;
                        default:
                            throw;
                    }
                }
                catch (WebException e)
                {
                    // Logs the whole exception text rather than just the message, then falls
                    // through to the retry.
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                }

                // A null result here means the first request failed with a handled code or a web
                // error, so the request is repeated while impersonating m_Address.
                if (m_FolderResult == null)
                {
                    Helper.Log(string.Format(CultureInfo.InvariantCulture, "User has no access to mailbox {0}. Try impersonation.", m_Address));

                    // The service object is shared with the child enumerators, so from here on
                    // every request made through it runs under this impersonation until it is
                    // reset.
                    m_Service.ExchangeImpersonation = new I.Identity(m_Address);

                    try
                    {
                        m_FolderResult = m_Service.FindFolder(m_ParentFolderId, Constants.FolderPropertyPaths);
                        // The return exits the constructor; the finally block resets impersonation
                        // only when this request failed, so the child enumerators keep it.
                        return;
                    }
                    catch (I.ServiceRequestException e)
                    {
                        // Each handled code logs and returns with m_FolderResult still null, so
                        // the finally block clears the impersonation.
                        switch (e.ResponseCode)
                        {
                            case "ErrorImpersonateUserDenied":
                            case "ErrorNonPrimarySmtpAddress":
                                Helper.Log(string.Format(CultureInfo.InvariantCulture, "Impersonation {0} failed: {1}", m_Address, e.ResponseCode));
                                break;
                            case "ErrorNonExistentMailbox":
                                Helper.Log("Cannot get Folders for address " + pAddress +
                                           ". Mailbox does not exist for this address.");
                                break;
                            default:
                                throw;
                        }
                        return;
                    }
                    catch (WebException e)
                    {
                        Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
                        return;
                    }
                    finally
                    {
                        if (m_FolderResult == null)
                        {
                            Helper.Log("Reset impersonation.");
                            m_Service.ExchangeImpersonation = null;
                        }
                    }
                }
                // The Root case ends here whether the first request succeeded or not.
                return;
            }
            else if (pFolderToEnumerate == I.StandardFolder.ArchiveMsgFolderRoot)
            {
                try
                {
                    // The folder id is built the same way as m_ParentFolderId in this branch, and
                    // the request is not paged.
                    m_FolderResult = m_Service.FindFolder(new I.StandardFolderId(I.StandardFolder.ArchiveMsgFolderRoot, new I.Mailbox(m_Address)), Constants.FolderPropertyPaths);
                    return;
                }
                catch (I.ServiceRequestException e)
                {
                    switch (e.ResponseCode)
                    {
                        case "ErrorMailboxStoreUnavailable":
                            Helper.Log("The mailbox database is temporarily unavailable.");
                            break;
                        case "ErrorNonExistentMailbox":
                            Helper.Log("Cannot get Archive for address " + pAddress +
                                       ". Mailbox does not exist for this address.");
                            break;
                        // These codes end the archive enumeration silently with no folders.
                        case "ErrorFolderNotFound":
                        case "ErrorAccessDenied":
                        case "ErrorIncorrectSchemaVersion":
                        case "ErrorSchemaValidation":
                            break;
                        default:
                            Helper.Log("Cannot get Archive for address " + m_Address +
                                       ". Response Code: " + e.ResponseCode + ". Exception: " + e.Message);
                            // Unlisted codes are logged with their response code and then
                            // rethrown.
                            throw;
                    }
                    return;
                }
                catch (WebException e)
                {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                    return;
                }
            }
            // This paged path covers None (child folders) and every standard folder other than
            // Root and ArchiveMsgFolderRoot.
            try
            {
                // The first page starts at offset 0, and its size is whatever
                // PagingHelper.NumberOfFolders holds at this moment.
                I.IndexedPageView viewFolder = new I.IndexedPageView(0, I.IndexBasePoint.Beginning, PagingHelper.NumberOfFolders);
                var stopwatch = Stopwatch.StartNew();
                m_FolderResult = m_Service.FindFolder(m_ParentFolderId, Constants.FolderPropertyPaths, viewFolder);
                stopwatch.Stop();
                // Integer division gives whole seconds, so 2999 ms is reported as 2. The count
                // lets PagingHelper relate the duration to the page size.
                PagingHelper.SettlePagingOfFolders(Convert.ToInt32(stopwatch.ElapsedMilliseconds / 1000), m_FolderResult.Folders.Count);
            }
            catch (I.ServiceRequestException e)
            {
                switch (e.ResponseCode)
                {
                    // ErrorNonExistentMailbox only logs, but m_FolderResult is still null because
                    // the assignment never ran.
                    case "ErrorAccessDenied":
                        m_FolderResult = null;
                        break;
                    case "ErrorNonExistentMailbox":
                        Helper.Log("Cannot get Folders for address " + pAddress +
                                   ". Mailbox does not exist for this address.");
                        break;
                    default:
                        throw;
                }
            }
            catch (WebException e)
            {
                Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
                m_FolderResult = null;
            }

            // The item request runs even when the folder request failed, because the two results
            // are independent.
            try
            {
                I.IndexedPageView viewItem = new I.IndexedPageView(0, I.IndexBasePoint.Beginning, PagingHelper.NumberOfItems);
                var stopwatch = Stopwatch.StartNew();
                m_ItemResult = m_Service.FindItem(m_ParentFolderId, Constants.ItemPropertyPaths, viewItem);
                stopwatch.Stop();
                PagingHelper.SettlePagingOfItems(Convert.ToInt32(stopwatch.ElapsedMilliseconds / 1000), m_ItemResult.Items.Count);
            }
            catch (I.ServiceRequestException e)
            {
                switch (e.ResponseCode)
                {
                    case "ErrorAccessDenied":
                        m_ItemResult = null;
                        break;
                    case "ErrorServerBusy":
                        Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName + "'. e.ResponseCode: " +
                            e.ResponseCode + ". Exception: " + e);
                        m_ItemResult = null;
                        break;
                    case "ErrorNonExistentMailbox":
                        Helper.Log("Cannot get Items for address " + pAddress +
                                   ". Mailbox does not exist for this address.");
                        break;
                    default:
                        throw;
                }
            }
            catch (WebException e)
            {
                Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                m_ItemResult = null;
            }
        }

        /// <summary>
        /// Returns true while positioned on a folder or item. The order is cancellation check,
        /// stored exception, folder phase and then item phase. Once the folders are exhausted the
        /// same call moves on to items, so the caller sees one continuous sequence.
        /// </summary>
        public bool Next()
        {
            if (Helper.CancellationPending())
            {
                return false;
            }
            // Nothing in this class sets it; Reset only clears it.
            if (m_LastException != null)
            {
                throw m_LastException;
            }
            if (!m_FinishedFolders && m_FolderResult != null)
            {
                // Example: for a page of 3 folders, the index goes -1→0→1→2 over three true
                // returns. On the fourth call 3 is not less than 3, so the code checks for another
                // page.
                if (m_FolderIndex + 1 < m_FolderResult.Folders.Count)
                {
                    m_FolderIndex++;
                    return true;
                }

                // False means the server holds more folders. The next page starts at the
                // IndexedPagingOffset returned with the previous response.
                if (!m_FolderResult.IncludesLastItemInRange)
                {
                    I.IndexedPageView view = new I.IndexedPageView(
                        m_FolderResult.IndexedPagingOffset, I.IndexBasePoint.Beginning, PagingHelper.NumberOfFolders);
                    try
                    {
                        var stopwatch = Stopwatch.StartNew();
                        m_FolderResult = m_Service.FindFolder(m_ParentFolderId, Constants.FolderPropertyPaths, view);
                        stopwatch.Stop();
                        PagingHelper.SettlePagingOfFolders(Convert.ToInt32(stopwatch.ElapsedMilliseconds / 1000), m_FolderResult.Folders.Count);
                    }
                    catch (I.ServiceRequestException e)
                    {
                        // Every path clears m_FolderResult. ErrorAccessDenied then ends the folder
                        // phase, while any other code is logged and rethrown.
                        switch (e.ResponseCode)
                        {
                            case "ErrorAccessDenied":
                                Helper.Log("Cannot get subfolders in folder: " + m_ParentFolder.DisplayName +
                                           ". Access Denied.");
                                 m_FolderResult = null;
                                break;
                            default:
                                Helper.Log("Cannot get subfolders in folder '" + m_ParentFolder.DisplayName + "'. Exception: " + e);
                                m_FolderResult = null;
                                throw;
                        }
                    }
                    catch (WebException e)
                    {
                        Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
                        m_FolderResult = null;
                    }

                    // Set to 0, not -1, because this call already positions on the first folder of
                    // the new page.
                    m_FolderIndex = 0;
                    // An empty or failed page ends the folder phase, and this call goes on to the
                    // items.
                    if (m_FolderResult != null && m_FolderIndex < m_FolderResult.Folders.Count)
                    {
                        return true;
                    }
                }
            }

            // Reached when there is no folder result, the last folder page is used up, or a new
            // page came back empty or failed. From now on the accessors read items and
            // GetChildHierarchicalEnumerator returns null.
            m_FinishedFolders = true;
            // Root and archive-root instances, and failed item requests, end the enumeration here.
            if (m_ItemResult == null)
            {
                return false;
            }
            if (m_ItemIndex + 1 < m_ItemResult.Items.Count)
            {
                m_ItemIndex++;
                return true;
            }

            // Items page the same way folders do, starting from the offset the previous item
            // response returned.
            if (!m_ItemResult.IncludesLastItemInRange)
            {
                I.IndexedPageView view = new I.IndexedPageView(m_ItemResult.IndexedPagingOffset,
                                                               I.IndexBasePoint.Beginning,
                                                               PagingHelper.NumberOfItems);
                try
                {
                    var stopwatch = Stopwatch.StartNew();
                    m_ItemResult = m_Service.FindItem(m_ParentFolderId, Constants.ItemPropertyPaths,
                                                      view);
                    stopwatch.Stop();
                    PagingHelper.SettlePagingOfItems(Convert.ToInt32(stopwatch.ElapsedMilliseconds / 1000), m_ItemResult.Items.Count);
                }
                catch (I.ServiceRequestException e)
                {
                    // Each listed code logs and clears the result, which ends the items; any other
                    // code is logged, cleared and rethrown.
                    switch (e.ResponseCode)
                    {
                        case "TimeoutTest":
                            Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName +
                                       "'. Maximum timeout is set to " + Constants.cRequestTimeout + ". Exception: " + e.ResponseCode);
                            m_ItemResult = null;
                            break;
                        case "ErrorAccessDenied":
                            Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName +
                                       "'. Exception ErrorAccessDenied: " + e.ResponseCode);
                            m_ItemResult = null;
                            break;
                        case "ErrorServerBusy":
                            Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName +
                                       "'. Server is busy. Exception: " + e.ResponseCode);
                            m_ItemResult = null;
                            break;
                        case "ErrorCalendarInvalidPropertyValue":
                            Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName +
                                       "'. Invalid Calendar Property: " + e.ResponseCode);
                            m_ItemResult = null;
                            break;
                        default:
                            Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName +
                                       "'. e.Response code: + " + e.ResponseCode +" . Exception: " + e);
                            m_ItemResult = null;
                            throw;
                    }
                }
                catch (WebException e)
                {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                    m_ItemResult = null;
                }
                // Set to 0 because this call lands on the first item of the new page; an empty or
                // failed page returns false.
                m_ItemIndex = 0;
                return m_ItemResult != null && m_ItemIndex < m_ItemResult.Items.Count;
            }
            // Every item of the last page has been returned.
            return false;
        }

        /// <summary>
        /// Only valid in the folder phase after Next returned true; before that the index is -1.
        /// </summary>
        private I.Folder GetCurrentFolder()
        {
            return m_FolderResult.Folders[m_FolderIndex];
        }
        /// <summary>
        /// Only valid after Next returned true in the item phase.
        /// </summary>
        private I.Item GetCurrentItem()
        {
            return m_ItemResult.Items[m_ItemIndex];
        }

        /// <summary>
        /// Size is the item size, and allocation is rounded up to whole clusters. For example, size
        /// 5000 with cluster 4096 gives allocated 8192 and wasted 3192. Folders report size 0.
        /// </summary>
        public void CalculateObjectSize(ISizeData pSizeData, int pClusterSize)
        {
            long plainSize = this.GetPlainSize();
            long allocated = plainSize;
            pSizeData.SetSize(plainSize);
            // GetSize equals GetPlainSize here. pClusterSize must be nonzero, or the modulo throws
            // DivideByZeroException.
            if (this.GetSize() % pClusterSize != 0)
            {
                allocated += pClusterSize - this.GetSize() % pClusterSize;
            }
            pSizeData.SetAllocated(allocated);
            // The file count is always 1. The folder count below covers only the folders in the
            // currently loaded page, not the whole folder.
            pSizeData.SetFiles(1);
            if (m_FolderResult == null)
            {
                pSizeData.SetFolders(0);
            }
            else
            {
                pSizeData.SetFolders(this.m_FolderResult.Folders.Count);
            }
            pSizeData.SetCompression(CompressionState.ComprNo);
            pSizeData.SetNumberOfHardLinks(1);
            if (allocated > plainSize)
            {
                pSizeData.SetWasted(allocated - plainSize);
                return;
            }
            pSizeData.SetWasted(0);
        }

        /// <summary>
        /// Does not rewind: it drops the loaded pages and the service, so a later Next returns
        /// false. The flags are kept.
        /// </summary>
        public void Reset()
        {
            m_Address = null;
            m_FinishedFolders = false;
            m_FolderResult = null;
            m_FolderIndex = -1;
            m_ItemResult = null;
            m_ItemIndex = -1;

            m_ParentFolder = null;
            m_Service = null;
            m_ParentPath = null;
            m_ParentObjectClass = null;
            m_LastException = null;
            m_ParentFolderId = null;
        }

        /// <summary>
        /// Every element of this enumerator and its children reports the same owner, taken from
        /// m_ParentObjectClass.
        /// </summary>
        public string GetOwner()
        {
            if (m_ParentObjectClass == null)
            {
                return string.Empty;
            }
            string owner = m_HierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoSidForOwner)
                                    ? m_ParentObjectClass.Sid
                                    : m_ParentObjectClass.SamAccountName;
            // A missing SID or account name is reported as cNotAvailable, not as an empty string.
            return string.IsNullOrEmpty(owner) ? Cysaren.Enumerators.Constants.cNotAvailable : owner;
        }

        public FileAttributes GetAttributes()
        {
            // Items get no attribute flags, so IsReadOnly below is always false.
            return IsFolder() ? FileAttributes.Directory : default(FileAttributes);
        }

        /// <summary>
        /// Only folders have children. The child's constructor makes its own requests immediately,
        /// so this call blocks on the network.
        /// </summary>
        public IHierarchicalEnumerator GetChildHierarchicalEnumerator()
        {
            if (m_FinishedFolders)
            {
                return null;
            }

            try
            {
                // The child's address argument is the current folder's display name, and its path
                // extends this one by that same name.
                return new MailBoxEnumerator(GetCurrentFolder(), m_Service, m_HierarchicalEnumeratorFlags,
                    m_ParentPath + Cysaren.Enumerators.Constants.cDelimiter + GetCurrentFolder().DisplayName, m_ParentObjectClass,
                    GetDisplayName(), I.StandardFolder.None);
            }
            catch (I.ServiceRequestException e)
            {
                switch (e.ResponseCode)
                {
                    // An ErrorAccessDenied coming out of the child's construction yields no child;
                    // other codes propagate.
                    case "ErrorAccessDenied":
                        return null;
                    default:
                        throw;
                }
            }
        }

        public string GetEnumeratedPath()
        {
            return m_ParentPath;
        }

        public long GetSize()
        {
            // Folders report 0, and items report their Size property.
            return m_FinishedFolders ? GetCurrentItem().Size : 0;
        }

        public long GetPlainSize()
        {
            return this.GetSize();
        }

        public string GetObjectName()
        {
            return GetDisplayName();
        }

        public string GetDisplayName()
        {
            if (!m_FinishedFolders)
            {
                return GetCurrentFolder().DisplayName;
            }
            // With heoLegacy an item is named by its message class, for example "IPM.Note",
            // instead of its subject.
            return m_HierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoLegacy)
                       ? GetCurrentItem().ItemClass
                       : GetCurrentItem().Subject;
        }

        public string GetFullPath()
        {
            // Example: enumerated path "Mailbox/Inbox" and name "Report" give "Mailbox/Inbox" +
            // cDelimiter + "Report".
            return GetEnumeratedPath() + Cysaren.Enumerators.Constants.cDelimiter + GetObjectName();
        }

        public bool IsCompressed()
        {
            return false;
        }

        public bool IsFolder()
        {
            return !m_FinishedFolders;
        }

        public bool IsLink()
        {
            return false;
        }

        public bool IsHidden()
        {
            return !m_FinishedFolders ? GetCurrentFolder().IsHidden : GetCurrentItem().IsHidden;
        }

        public bool IsReadOnly()
        {
            return GetAttributes().HasFlag(FileAttributes.ReadOnly);
        }

        public long LastAccessDate()
        {
            // No separate access time is read, so this mirrors the last modification time.
            return LastChangeDate();
        }

        public long LastChangeDate()
        {
            if (!m_FinishedFolders)
            {
                return Helper.ToFileTime(GetCurrentFolder().LastModifiedTime);
            }
            return Helper.ToFileTime(GetCurrentItem().LastModifiedTime);
        }

        public long CreationTime()
        {
            if (!m_FinishedFolders)
            {
                return Helper.ToFileTime(GetCurrentFolder().CreationTime);
            }
            // Items read CreatedTime while folders read CreationTime, and both go through
            // Helper.ToFileTime.
            return Helper.ToFileTime(GetCurrentItem().CreatedTime);
        }

        public IDotNetEnumerator GetEnumerator()
        {
            return new DotNetEnumerator(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The SoS expected a method.")]
        public TElementType GetElementType()
        {
            if (!m_FinishedFolders)
            {
                return TElementType.Folder;
            }
            // Matching is exact, so a derived class such as "IPM.Note.Custom" falls through to
            // File.
            switch (GetCurrentItem().ItemClass)
            {
                case "IPM.Note":
                    return TElementType.Mail;
                case "IPM.Appointment":
                    return TElementType.Appointment;
                case "IPM.Contact":
                    return TElementType.Contact;
                case "IPM.Document":
                    return TElementType.Document;
                case "IPM.Task":
                    return TElementType.Task;
            }
            return TElementType.File;
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The SoS expected a method.")]
        public long GetAlternateDataStreams()
        {
            // Folders and items without attachments report 0. Otherwise one extra GetMessage
            // request per item fetches the attachments, and their sizes are summed.
            long size = 0;
            if (m_FinishedFolders)
            {
                if (m_ItemResult.Items[m_ItemIndex].HasAttachments)
                {
                    foreach (var attachmentInfo in m_Service.GetMessage(m_ItemResult.Items[m_ItemIndex].ItemId, new List<I.PropertyPath>() { I.ItemPropertyPath.Attachments }).Attachments)
                    {
                        size += attachmentInfo.Size;
                    }

                }
            }
            return size;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Currently not in use, but will be used in the future.")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The SoS expected a method.")]
        public string GetMd5Checksum()
        {
            // Always returns an empty string, and the SHA-256 method below does the same.
            return string.Empty;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Currently not in use, but will be used in the future.")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The SoS expected a method.")]
        public string GetSha256Checksum()
        {
            return string.Empty;
        }

        /// <summary>
        /// Fetches the message on each call to read the sender name. Folders and items without a
        /// sender return an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The SoS expected a method.")]
        public string GetAutor()
        {
            if (m_FinishedFolders)
            {
                var sender = m_Service.GetMessage(m_ItemResult.Items[m_ItemIndex].ItemId).Sender;
                return sender == null ? string.Empty : sender.Name;
            }
            return string.Empty;
        }
    }
}
