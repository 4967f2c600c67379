/*
 * Lists one Exchange folder as a two-level listing: first its subfolders, then its items, each
 * fetched page by page from the service. The constructor fetches the first page of both listings.
 * Next steps an index through the current page, asks for the following page when that one is used
 * up, and moves from subfolders to items once subfolders run out. It then sets m_FinishedFolders,
 * which every accessor reads to decide whether it describes a folder or an item. A listing that
 * fails with access denied or a network error becomes null, and Next treats it as empty; other
 * service errors are thrown.
 */
using System;
using System.IO;
using Independentsoft.Exchange;
using Cysaren.Enumerators.Exchange;

namespace Cysaren.Enumerators
{
	public class MailBoxEnumerator : IHierarchicalEnumerator
	{
		#region Private fields
		/// <summary>
		/// Paging window for subfolder queries. It starts at offset 0, and Next replaces it with a
		/// window at the returned paging offset whenever a page is used up.
		/// </summary>
		private IndexedPageView m_FolderView = new IndexedPageView(0, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
		/// <summary>
		/// -1 places the index before the first entry of the page, so the first successful Next
		/// moves it to 0.
		/// </summary>
		private int m_FolderIndex = -1;
		
		private IndexedPageView m_ItemView = new IndexedPageView(0, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
		private int m_ItemIndex = -1;

		private string m_Address;
		#endregion
		
		#region Private Properties
		/// <summary>
		/// False while Next returns subfolders and set once they are exhausted, after which
		/// accessors describe the current item; only Reset clears it.
		/// </summary>
		private bool m_FinishedFolders = false;
		
		/// <summary>
		/// Null after a failed query, which Next treats as having no subfolders.
		/// </summary>
		private FindFolderResponse m_FolderResult;
		/// <summary>
		/// Lazily filled by GetCurrentFolder and cleared by Next, so each access after a step reads
		/// the entry at the new index.
		/// </summary>
		private Folder m_CurrentFolder;
		
		private FindItemResponse m_ItemResult;
		private Item m_CurrentItem;
		
		private Folder m_ParentFolder;
		private Service m_Service;
		private string m_ParentPath;
		private string m_ParentOwner;
		
		/// <summary>
		/// When set, the enumerator holds no folder or service, and Next throws this exception on
		/// its first call.
		/// </summary>
		private Microsoft.Exchange.WebServices.Data.ServiceResponseException m_LastException;
		
		#endregion
		
		#region Construction

		public MailBoxEnumerator(Folder pParentFolder, Service pService, string pParentPath, string pParentOwner, string pAddress) {
			m_Address = pAddress;
			m_Service = pService;
			m_ParentFolder = pParentFolder;
			// A null path stays null; string concatenation treats it as empty, so a child's path
			// then begins with the delimiter.
			if (pParentPath != null)
			{
				m_ParentPath = pParentPath;
			}
			m_ParentOwner = pParentOwner;
			
			try
			{
				// Only the first page is fetched here; Next requests the later pages.
				m_FolderResult = m_Service.FindFolder(m_ParentFolder.FolderId, m_FolderView);
			} catch (Independentsoft.Exchange.ServiceRequestException e) {
				switch (e.ResponseCode)
				{
					case "ErrorAccessDenied":
						m_FolderResult = null;
						break;
						
					default:
						throw e;
				}
			} catch (System.Net.WebException e) {
				Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
				m_FolderResult = null;
			}
			
			try
			{
				m_ItemResult = m_Service.FindItem(m_ParentFolder.FolderId, m_ItemView);
			} catch (Independentsoft.Exchange.ServiceRequestException e) {
				switch (e.ResponseCode)
				{
					case "ErrorAccessDenied":
						m_ItemResult = null;
						break;
						
					case "ErrorServerBusy":
						Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName + "'. Exception: " + e.ResponseCode);
						m_ItemResult = null;
						break;
						
					default:
						throw e;
				}
			} catch (System.Net.WebException e) {
				Helper.Log("Stauts: " + e.Status + ", Message: " + e);
				m_ItemResult = null;
			}
		}

		/// <summary>
		/// Creates an enumerator for a mailbox that could not be listed, so that the stored failure
		/// reaches the caller through Next rather than during construction.
		/// </summary>
		public MailBoxEnumerator(Microsoft.Exchange.WebServices.Data.ServiceResponseException pException, string pAddress) {
			m_Address = pAddress;
			m_LastException = pException;
		}

		#endregion
		
		#region Private Methods
		/// <summary>
		/// Example with a page size of 2 and three subfolders: the first two calls move to indexes
		/// 0 and 1. The third finds offset 2 below the total of 3, fetches a page holding one
		/// folder and sets the index to 0. The fourth call falls through to the items.
		/// </summary>
		public bool Next() {
			if (Helper.CancellationPending()) {
				return false;
			}
			
			// This check comes before any field use, because in an enumerator built from an
			// exception the listings were never fetched.
			if (m_LastException != null) {
				throw m_LastException;
			}
			
			m_CurrentFolder = null;
			
			if (m_FolderResult != null) {
				if (m_FolderIndex + 1 < m_FolderResult.Folders.Count) {
					m_FolderIndex++;
					return true;
				} else {
					// IndexedPagingOffset is where the next page starts, so while it is below the
					// total there are more subfolders to request.
					if (m_FolderResult.IndexedPagingOffset < m_FolderResult.TotalItemsInView) {
						m_FolderView = new IndexedPageView(m_FolderResult.IndexedPagingOffset, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
						
						try
						{
							m_FolderResult = m_Service.FindFolder(m_ParentFolder.FolderId, m_FolderView);
						} catch (Independentsoft.Exchange.ServiceRequestException e) {
							switch (e.ResponseCode)
							{
								case "ErrorAccessDenied":
									Helper.Log("Cannot get subfolders in folder: " + m_ParentFolder.DisplayName  + ". Access Denied.");
									m_FolderResult = null;
									break;
									
								default:
									// The listing is cleared before rethrowing, so a later call
									// skips straight to the items.
									m_FolderResult = null;
									throw e;
							}
						} catch (System.Net.WebException e) {
							Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
							m_FolderResult = null;
						}
						// The index is set to 0, not -1, because this call itself moves onto the
						// first entry of the new page. An empty or failed page goes on to the items.
						m_FolderIndex = 0;
						if ((m_FolderResult != null) && (m_FolderIndex < m_FolderResult.Folders.Count)) {
							return true;
						}
					}
				}
			}
			
			// Reached once subfolders are exhausted or their listing failed; from here on, every
			// accessor describes items.
			m_FinishedFolders = true;
			m_CurrentItem = null;
			
			if (m_ItemResult != null) {
				if (m_ItemIndex + 1 < m_ItemResult.Items.Count) {
					m_ItemIndex++;
					return true;
				} else {
					if (m_ItemResult.IndexedPagingOffset < m_ItemResult.TotalItemsInView) {
						m_ItemView = new IndexedPageView(m_ItemResult.IndexedPagingOffset, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
						try
						{
							m_ItemResult = m_Service.FindItem(m_ParentFolder.FolderId, m_ItemView);
						} catch (Independentsoft.Exchange.ServiceRequestException e) {
							switch (e.ResponseCode)
							{
								case "TimeoutTest":
									Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName + "'. Masimum timeout is set to " + Exchange.Constants.cRequestTimeout + ". Exception: " + e.ResponseCode);
									m_ItemResult = null;
									break;
									
								case "ErrorAccessDenied":
									Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName + "'. Exception: " + e.ResponseCode);
									m_ItemResult = null;
									break;
									
								case "ErrorServerBusy":
									Helper.Log("Cannot get items in folder '" + m_ParentFolder.DisplayName + "'. Server is busy. Exception: " + e.ResponseCode);
									m_ItemResult = null;
									break;
								default:
									m_ItemResult = null;
									throw e;
							}
						} catch (System.Net.WebException e) {
							Helper.Log("Stauts: " + e.Status + ", Message: " + e);
							m_ItemResult = null;
						}
						m_ItemIndex = 0;
						// Unlike the folder branch, an empty or failed item page ends the
						// enumeration.
						return (m_ItemResult != null) && (m_ItemIndex < m_ItemResult.Items.Count);
					}
				}
			}
			return false;
		}

		private Folder GetCurrentFolder() {
			if (m_CurrentFolder == null) {
				// This needs a prior Next that returned true in the folder phase; at index -1 or
				// on a null listing there is no entry to read.
				m_CurrentFolder = m_FolderResult.Folders[m_FolderIndex];
			}
			return m_CurrentFolder;
		}
		private Item GetCurrentItem() {
			if (m_CurrentItem == null) {
				m_CurrentItem = m_ItemResult.Items[m_ItemIndex];
			}
			return m_CurrentItem;
		}
		#endregion
		
		#region ISizeData

		/// <summary>
		/// Allocation rounds the size up to whole clusters. For example, a size of 5000 with
		/// 4096-byte clusters gives 8192 allocated and 3192 wasted.
		/// The folder count is the number of subfolders in the current page only.
		/// </summary>
		public void CalculateObjectSize(ISizeData pSizeData, int pClusterSize) {
			long lSize = GetPlainSize();
			long lAllocated = lSize;
			
			pSizeData.SetSize(lSize);
			if (GetSize() % pClusterSize != 0) {
				lAllocated += pClusterSize - GetSize() % pClusterSize;
			}
			
			pSizeData.SetAllocated(lAllocated);
			pSizeData.SetFiles(1);
			
			if (m_FolderResult == null) {
				pSizeData.SetFolders(0);
			} else {
				pSizeData.SetFolders(m_FolderResult.Folders.Count);
			}
			
			// The count is the size divided by the CD-ROM cluster size, rounded up. For example, a
			// size of 2500 with clusters of 1000 gives 2 full clusters plus 1.
			int lClusters = (int) GetSize() / Constants.cCdRomClusterSize;
			if ((GetSize() % Constants.cCdRomClusterSize) != 0) {
				lClusters += 1;
			}
			
			pSizeData.SetCdromClusters(lClusters);
			pSizeData.SetCompression(CompressionState.ComprNo);
			pSizeData.SetNumberOfHardLinks(1);
			
			if (lAllocated > lSize) {
				pSizeData.SetWasted(lAllocated - lSize);
			} else {
				pSizeData.SetWasted(0);
			}
		}
		#endregion
		
		#region IBaseEnumerator
		/// <summary>
		/// Starts both listings over from their first page by querying the service again. Any
		/// exception from these queries reaches the caller.
		/// </summary>
		public void Reset() {
			m_FinishedFolders = false;
			m_FolderIndex = -1;
			m_ItemIndex = -1;
			
			m_FolderView = new IndexedPageView(0, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
			
			m_ItemView = new IndexedPageView(0, IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
			
			m_ItemResult = m_Service.FindItem(m_ParentFolder.FolderId, m_ItemView);
			m_FolderResult = m_Service.FindFolder(m_ParentFolder.FolderId, m_FolderView);
		}

		public string GetOwner() {
			return m_ParentOwner;
		}
		
		public FileAttributes GetAttributes() {
			return (IsFolder()) ? FileAttributes.Directory : 0;
		}

		public IHierarchicalEnumerator GetChildHierarchicalEnumerator() {
			// Items have no children, so in the item phase there is nothing to descend into.
			if (m_FinishedFolders) {
				return null;
			}
			
			try
			{
				// The child's path adds the folder's display name to this path. Its address is the
				// folder id, because GetDisplayName returns that in the folder phase. The child's
				// constructor queries the service, which is where access denied can come from.
				return new MailBoxEnumerator(GetCurrentFolder(), m_Service, m_ParentPath + Constants.cDelimiter + GetCurrentFolder().DisplayName, m_ParentOwner, GetDisplayName());
			} catch (Independentsoft.Exchange.ServiceRequestException e) {
				switch(e.ResponseCode)
				{
					case "ErrorAccessDenied":
						return null;
					default:
						throw e;
				}
			}
		}

		public string GetEnumeratedPath() {
			return m_ParentPath;
		}

		public long GetSize() {
			// Folders report a size of 0, so only items add to size totals.
			return m_FinishedFolders ? GetCurrentItem().Size : 0;
		}
		
		public long GetPlainSize() {
			return GetSize();
		}
		
		public string GetObjectName() {
			// For example, an item gives its item class followed by its id in parentheses, while a
			// folder gives its display name.
			return m_FinishedFolders ? GetCurrentItem().ItemClass + " (" + GetDisplayName() + ")" : GetCurrentFolder().DisplayName;
		}

		public string GetFullPath() {
			return GetEnumeratedPath() + Constants.cDelimiter + GetObjectName();
		}

		public string GetDisplayName() {
			// Ids, not readable titles, serve as display names and are passed to child enumerators
			// as their address.
			return m_FinishedFolders ? GetCurrentItem().ItemId.Id : GetCurrentFolder().FolderId.Id;
		}

		public bool IsCompressed() {
			return false;
		}
		
		public bool IsFolder() {
			return m_FinishedFolders == false;
		}

		public bool IsLink() {
			return false;
		}

		public bool IsHidden() {
			return false;
		}

		public bool IsReadOnly() {
			if (!m_FinishedFolders) {
				// Read-only means the entry can be read but can be neither deleted nor modified.
				return (!GetCurrentFolder().EffectiveRights.Delete && !GetCurrentFolder().EffectiveRights.Modify && GetCurrentFolder().EffectiveRights.Read);
			} else {
				return (!GetCurrentItem().EffectiveRights.Delete && !GetCurrentItem().EffectiveRights.Modify && GetCurrentItem().EffectiveRights.Read);
			}
		}

		public long LastAccessDate () {
			// Access time is reported as the last modification time.
			return LastChangeDate();
		}

		public long LastChangeDate() {
			if (!m_FinishedFolders) {
				// Folders carry no timestamps here, so the sentinel stands in for both the change
				// and the creation time.
				return Constants.cInvalidFileTime;
			}
			
			return GetCurrentItem().LastModifiedTime.ToFileTime();
		}

		public long CreationTime() {
			if (!m_FinishedFolders) {
				return Constants.cInvalidFileTime;
			}

			return GetCurrentItem().CreatedTime.ToFileTime();
		}

		public IDotNetEnumerator GetEnumerator() {
			return new DotNetEnumerator(this);
		}
		#endregion
	}
}
