using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;

using Cysaren.Enumerators.Exchange;

namespace Cysaren.Enumerators {
    /// <summary>
    /// Enumerator to access Microsoft Outlook Exchange
    /// </summary>
    public class ExchangeEnumerator : IHierarchicalEnumerator {
        /// <summary>
        /// Enumeration runs in three phases: mailboxes, then archives, then public folders. These
        /// two flags record which phase the cursor is in, and every getter branches on them.
        /// </summary>
        private bool m_FinishedMailboxes = false;
        private bool m_FinishedArchiveRoot = false;
        private Independentsoft.Exchange.Service m_Service;
        private Independentsoft.Exchange.FindFolderResponse m_PublicFolderResult;
        private Independentsoft.Exchange.FindFolderResponse m_PublicFolderFirstPage;
        /// <summary>
        /// The indexes start at -1 so the first Next() moves to element 0.
        /// </summary>
        private int m_AddressIndex = -1;
        private List<string> m_Addresses = new List<string>();
        private int m_FolderIndex = -1;
        /// <summary>
        /// Views page results in chunks of cNumberOfElementsToQuery.
        /// </summary>
        private Independentsoft.Exchange.IndexedPageView m_FolderView = new Independentsoft.Exchange.IndexedPageView(Exchange.Constants.cNumberOfElementsToQuery);
        private Independentsoft.Exchange.IndexedPageView m_PublicFolderView = new Independentsoft.Exchange.IndexedPageView(Exchange.Constants.cNumberOfElementsToQuery);

        private System.Collections.ObjectModel.Collection<MailboxArchive> m_MailboxesArchive = new System.Collections.ObjectModel.Collection<MailboxArchive>();
        int m_ArchiveIndex = -1;
        private string m_Username;
        private string m_Password;

        /// <summary>
        /// Uses username and password to enumerate ALL mailboxes using AD (only Outlook Mailboxes, no health/system mailboxes)
        /// </summary>
        /// <param name="pUsername">The username to login wit</param>
        /// <param name="pPassword">The password to login with</param>
        /// <param name="pIdentifier">The details about the exchange server to access (Url/ Hostname)</param>
        /// <param name="pIdentifierIsUrl">Whether or not the supplied indentifier is a complete url (with https:// etc.)</param>
        public ExchangeEnumerator(string pUsername, string pPassword, string pIdentifier, bool pIdentifierIsUrl = false, List<string> pMailAddresses = null) {
            m_Username = pUsername;
            m_Password = pPassword;
            var _NetworkCredential = new System.Net.NetworkCredential(m_Username, m_Password);

            string _ExchangeUrl;
            if(!pIdentifierIsUrl) {
                _ExchangeUrl= Helper.GetExchangeUrl(pIdentifier);
            } else {
                _ExchangeUrl = pIdentifier;
            }
            m_Service = new Independentsoft.Exchange.Service(_ExchangeUrl, _NetworkCredential);

            // A null address list makes init() enumerate all mailboxes through the directory.
            m_Addresses = pMailAddresses;

            this.init();
        }

        /// <summary>
        /// Uses current CURRENT SECURITY CONTEXT to enumerate ALL mailboxes using AD
        /// </summary>
        /// <param name="pIdentifier">Must be EXCHANGE Hostname or Url (e.g. Hostname=mail.contoso.com, Url: https://mail.contoso.com/EWS/Exchange.asmx</param>
        public ExchangeEnumerator(string pIdentifier, bool pIdentifierIsUrl = false, List<string> pMailAddresses = null) {
            System.Net.ICredentials _NetworkCredential = System.Net.CredentialCache.DefaultCredentials;
            // This sets a process-wide flag, so GetAuthenticatedUserName reports the Windows user
            // for every instance afterwards that has no user name of its own.
            Global.UseDefaultCredentials = true;

            string _ExchangeUrl;
            if(!pIdentifierIsUrl) {
                _ExchangeUrl = Helper.GetExchangeUrl(pIdentifier);
            } else {
                _ExchangeUrl = pIdentifier;
            }

            m_Service = new Independentsoft.Exchange.Service(_ExchangeUrl, _NetworkCredential);

            m_Addresses = pMailAddresses;

            this.init();
        }

        /// <summary>
        /// The username and password stay null here, so directory lookups run as the current
        /// process identity.
        /// </summary>
        public ExchangeEnumerator(Independentsoft.Exchange.Service pService) {
            m_Service = pService;
            // No address list is given, so init() enumerates all mailboxes through the directory.
            m_Addresses = null;
            this.init();
        }

        /// <summary>
        /// Maps the reported server version to the newest request schema it supports. For example,
        /// 14.2 maps to Exchange2010_SP2, 14.1 to SP1, and 8.1 to Exchange2007_SP1. Any other
        /// version falls back to Exchange2007.
        /// </summary>
        static Independentsoft.Exchange.RequestServerVersion DetectRequestServerVersion(Independentsoft.Exchange.ServerVersionInfo pInfo) {
            Helper.Log("Exchange Server Version " + pInfo.MajorVersion + "." + pInfo.MinorVersion + " (Build " + pInfo.MajorBuildNumber + ")");
            if(pInfo.MajorVersion == 15) {
                return Independentsoft.Exchange.RequestServerVersion.Exchange2013;
            } else {
                if(pInfo.MajorVersion == 14) {
                    if(pInfo.MinorVersion > 1) {
                        return Independentsoft.Exchange.RequestServerVersion.Exchange2010_SP2;
                    } else if(pInfo.MinorVersion > 0) {
                        return Independentsoft.Exchange.RequestServerVersion.Exchange2010_SP1;
                    } else {
                        return Independentsoft.Exchange.RequestServerVersion.Exchange2010;
                    }
                } else if(pInfo.MajorVersion == 8 && pInfo.MinorVersion > 0) {
                    return Independentsoft.Exchange.RequestServerVersion.Exchange2007_SP1;
                }
            }
            return Independentsoft.Exchange.RequestServerVersion.Exchange2007;
        }

        /// <summary>
        /// Detects the schema version, resolves the address list, probes every mailbox for an
        /// archive, and opens the first page of public folders. Every one of these calls goes to
        /// the server at construction time.
        /// </summary>
        private void init() {
            m_Service.Timeout = Exchange.Constants.cRequestTimeout;
            // Exchange2007 is set first so the probe request is accepted by any supported server.
            // The response then reveals the actual version.
            m_Service.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2007;

            try{
                Independentsoft.Exchange.FindFolderResponse _RootFolderResponse = m_Service.FindFolder(Independentsoft.Exchange.StandardFolder.MsgFolderRoot);
                m_Service.RequestServerVersion = DetectRequestServerVersion(_RootFolderResponse.ServerVersionInfo);
                Helper.Log("Detected 'Request Server Version': " + m_Service.RequestServerVersion);
            } catch(Independentsoft.Exchange.ServiceRequestException ex) {
                Helper.Log("Response Code: " + ex.ResponseCode + ", Message: " + ex.Message);
            }


            if(m_Addresses == null) {
                m_Addresses = ExchangeEnumeratorProgram.ADLib.GetAllMailboxes(m_Username, m_Password);
            }

            // Sorting the list makes the mailbox and archive order alphabetical. It also sorts a
            // list the caller passed in, in place.
            m_Addresses.Sort();

            foreach(string _Address in m_Addresses) {
                Independentsoft.Exchange.Mailbox _Mailbox = new Independentsoft.Exchange.Mailbox(_Address);
                try {
                    Independentsoft.Exchange.StandardFolderId _StandardFolderId = new Independentsoft.Exchange.StandardFolderId(Independentsoft.Exchange.StandardFolder.Archive, _Mailbox);
                    Independentsoft.Exchange.Folder _ArchiveRoot = m_Service.GetFolder(_StandardFolderId);
                    m_MailboxesArchive.Add(new MailboxArchive(_Address, _ArchiveRoot));
                } catch(Independentsoft.Exchange.ServiceRequestException e) {
                    // These codes mean the address has no archive, or the archive cannot be read.
                    // The address is left out of the archive phase. Any unlisted code aborts
                    // construction.
                    switch(e.ResponseCode) {
                        case "ErrorFolderNotFound":
                        case "ErrorAccessDenied":
                        case "ErrorIncorrectSchemaVersion":
                        case "ErrorSchemaValidation":
                            break;
                        case "ErrorMailboxStoreUnavailable":
                            Helper.Log("The mailbox database is temporarily unavailable.");
                            break;
                        default:
                            Helper.Log("Cannot get Archive for address" + _Address + " Response Code: " + e.ResponseCode + ", Exception: " + e.Message);
                            throw;
                    }
                } catch(System.Net.WebException e) {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                }
            }


            //Public Folders
            try {
                m_PublicFolderView = new Independentsoft.Exchange.IndexedPageView(0, Independentsoft.Exchange.IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);
                // Only the first page of public folders is fetched here. Next() requests later
                // pages.
                m_PublicFolderResult = m_Service.FindFolder(m_Service.GetFolder(Independentsoft.Exchange.StandardFolder.PublicFoldersRoot).FolderId, Independentsoft.Exchange.FolderPropertyPath.AllPropertyPaths);
                m_PublicFolderFirstPage = m_PublicFolderResult;
                if(m_PublicFolderResult != null) {
                    Helper.Log("Public folders exist");
                }
            } catch(Independentsoft.Exchange.ServiceRequestException e) {
                // Missing or forbidden public folders leave m_PublicFolderResult null, which skips
                // the public folder phase. Other codes abort construction.
                switch(e.ResponseCode) {
                    case "ErrorNoPublicFolderReplicaAvailable":
                        Helper.Log("There are no public folders available");
                        break;
                    case "ErrorAccessDenied":
                        Helper.Log("Cannot get public folders: Access Denied.");
                        break;
                    case "ErrorItemNotFound":
                        Helper.Log("Cannot get public folders: ErrorItemNotFound.");
                        break;
                    default:
                        Helper.Log("Cannot get public folders. Response Code: " + e.ResponseCode + ", Exception: " + e.Message);
                        throw;
                }
            } catch(System.Net.WebException e) {
                Helper.Log("Stauts: " + e.Status + ", Message: " + e);
            }
        }

        /// <summary>
        /// Find the next file or folder in the Exchange server.
        /// </summary>
        /// <returns>Whether or not another object can be accessed.</returns>
        public bool Next() {
            // Cancellation ends enumeration just as exhausting all entries does.
            if(Helper.CancellationPending()) {
                return false;
            }

            if(m_AddressIndex + 1 < m_Addresses.Count) {
                m_AddressIndex++;
                return true;
            }
            
            // Finished mailboxes, now try archive
            m_FinishedMailboxes = true;
            // Impersonation may still be set from the last mailbox child. It is cleared so that
            // archive and public folder access uses the service's own credentials.
            m_Service.ExchangeImpersonation = null;

            // Always try archive, it may be projected to something we cant access
            if(m_MailboxesArchive != null && m_ArchiveIndex + 1 < m_MailboxesArchive.Count) {
                m_ArchiveIndex++;
                return true;
            }
            
            // Finished archive, now try Public Folders
            m_FinishedArchiveRoot = true;
            // The folder index advances only in the public folder phase.
            m_FolderIndex++;
            if(m_PublicFolderResult != null) { 
                // The cursor returns true while the index still points inside the current page of
                // public folders.
                if(m_FolderIndex < m_PublicFolderResult.Folders.Count) {
                    return true;
                } else {
                    // see if there are more to query
                    if(m_PublicFolderResult.IndexedPagingOffset < m_PublicFolderResult.TotalItemsInView) {
                        m_FolderView = new Independentsoft.Exchange.IndexedPageView(m_PublicFolderResult.IndexedPagingOffset, Independentsoft.Exchange.IndexBasePoint.Beginning, Exchange.Constants.cNumberOfElementsToQuery);// set index
                        try {
                            m_PublicFolderResult = this.m_Service.FindFolder(this.m_Service.GetFolder(Independentsoft.Exchange.StandardFolder.PublicFoldersRoot).FolderId, m_FolderView);
                            // This call itself moves onto the first entry of the new page.
                            m_FolderIndex = 0;
                            return m_FolderIndex < m_PublicFolderResult.Folders.Count;
                        } catch(Microsoft.Exchange.WebServices.Data.ServiceResponseException e) {
                            // Error codes 197 and 230 end the public folder phase instead of
                            // propagating.
                            switch((int)e.ErrorCode) {
                                case 197:
                                    m_PublicFolderResult = null;
                                    break;
                                case 230:
                                    m_PublicFolderResult = null;
                                    break;
                                default:
                                    throw e;
                            }
                        } catch(Independentsoft.Exchange.ServiceRequestException) {
                            m_PublicFolderResult = null;
                        } catch(System.Net.WebException e) {
                            Helper.Log("Stauts: " + e.Status + ", Message: " + e);
                        }
                    }
                }
            }
            return false;
        }

        public void CalculateObjectSize(ISizeData pSizeData, int pClusterSize) {
            pSizeData.SetSize(this.GetSize());
            long size = this.GetSize();

            if(this.GetSize() % pClusterSize != 0) {
                size += pClusterSize;
            }
            pSizeData.SetAllocated(size);

            pSizeData.SetFiles(0);                                                          // 0 files
            // Folders are counted as mailboxes plus the public folders in the current page, if any.
            pSizeData.SetFolders(m_Addresses.Count + (m_PublicFolderResult == null ? 0 : m_PublicFolderResult.Folders.Count));
            // CD-ROM clusters are rounded up. For example, a size of 2049 with a cluster size of
            // 2048 gives 2 clusters.
            int cdSize = (int)this.GetSize() / Constants.cCdRomClusterSize;
            if(this.GetSize() % Constants.cCdRomClusterSize != 0) {                         // round up - if size is not the exact size of one cluster
                cdSize++;
            }
            pSizeData.SetCdromClusters(cdSize);
            pSizeData.SetCompression(CompressionState.ComprNo);

            pSizeData.SetNumberOfHardLinks(1);

            pSizeData.SetWasted(size - this.GetSize());
        }

        /// <summary>
        /// Resets all internal counters to zero, so the enumeration can be redone from the start.
        /// </summary>
        public void Reset() {
            m_Service.ExchangeImpersonation = null;
            m_FinishedMailboxes = false;
            m_FolderView = new Independentsoft.Exchange.IndexedPageView(Exchange.Constants.cNumberOfElementsToQuery);
            m_AddressIndex = -1;
            m_FolderIndex = -1;
            m_FinishedArchiveRoot = false;
            m_ArchiveIndex = -1;
            m_PublicFolderResult = m_PublicFolderFirstPage;
        }

        /// <summary>
        /// In the mailbox and archive phases the owner comes from a directory lookup, so every call
        /// queries each domain. In the public folder phase the owner is the service URL.
        /// </summary>
        public string GetOwner() {
            if(!m_FinishedMailboxes) {
                return ExchangeEnumeratorProgram.ADLib.GetOwnerByMailbox(m_Addresses[m_AddressIndex], m_Username, m_Password);
            } else if(!m_FinishedArchiveRoot) {
                return ExchangeEnumeratorProgram.ADLib.GetOwnerByMailbox(m_MailboxesArchive[m_ArchiveIndex].MailAddress, m_Username, m_Password);
            } else {
                return m_Service.Url;
            }
        }

        /// <summary>
        /// Gets the attributes of an exchange entity (normal, directory, compressed, encrypted, readonly, hidden, link...)
        /// </summary>
        /// <returns>File attributes</returns>
        public FileAttributes GetAttributes() {
      	    return FileAttributes.Directory;
        }

        /// <summary>
        /// Builds a managed EWS service with the same URL, impersonated user and credentials, fixed
        /// at the Exchange2007_SP1 schema. Explicit credentials are copied only when default
        /// credentials are off.
        /// </summary>
        public static Microsoft.Exchange.WebServices.Data.ExchangeService cloneService(Microsoft.Exchange.WebServices.Data.ExchangeService pService) {
            Microsoft.Exchange.WebServices.Data.ExchangeService ret = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2007_SP1);
            ret.ImpersonatedUserId = pService.ImpersonatedUserId;
            ret.Url = pService.Url;
            ret.UseDefaultCredentials = pService.UseDefaultCredentials;
            if(!ret.UseDefaultCredentials) {
                ret.Credentials = pService.Credentials;
            }
            return ret;
        }

        /// <summary>
        /// Mailbox access is tried first with the service credentials, then through impersonation
        /// of the mailbox address. Returns null when impersonation is denied.
        /// </summary>
        public IHierarchicalEnumerator GetChildHierarchicalEnumerator() {
            if(!m_FinishedMailboxes) {
                Independentsoft.Exchange.Mailbox _Mailbox = new Independentsoft.Exchange.Mailbox(m_Addresses[m_AddressIndex]);
                Independentsoft.Exchange.StandardFolderId _RootFolderId = new Independentsoft.Exchange.StandardFolderId(Independentsoft.Exchange.StandardFolder.MsgFolderRoot, _Mailbox);
                try {
                    //try with current CURRENT credentials
                    Independentsoft.Exchange.Folder _Folder = m_Service.GetFolder(_RootFolderId);
                    return new MailBoxEnumerator(_Folder, m_Service, this.GetFullPath(), this.GetOwner(), this.GetDisplayName());
                } catch(Independentsoft.Exchange.ServiceRequestException e) {
                    switch(e.ResponseCode) {
                        // ErrorItemNotFound falls through to the impersonation attempt. Any other
                        // code propagates.
                        case "ErrorItemNotFound":
                            break; // meaning that the administrator doesn't have enough permissions
                        default:
                            throw e;
                    }
                } catch(System.Net.WebException e) {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e.ToString());
                }
                //try with ExchangeImpersonation if Administrator
                m_Service.ExchangeImpersonation = new Independentsoft.Exchange.Identity(m_Addresses[m_AddressIndex]);
                try {
                    Independentsoft.Exchange.Folder _Folder = m_Service.GetFolder(_RootFolderId);
                    return new MailBoxEnumerator(_Folder, m_Service, this.GetFullPath(), this.GetOwner(), this.GetDisplayName());
                } catch(Independentsoft.Exchange.ServiceRequestException e) {
                    switch(e.ResponseCode) {
                        case "ErrorImpersonateUserDenied":
                            m_Service.ExchangeImpersonation = null;
                            return null;
                        default:
                            throw e;
                    }
                } catch(System.Net.WebException e) {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
                    m_Service.ExchangeImpersonation = null;
                    return null;
                }
            }

            if(!m_FinishedArchiveRoot) {
                try {
                    // The archive root was fetched in init(), so building this child issues no
                    // folder request here.
                    return new MailBoxEnumerator(m_MailboxesArchive[m_ArchiveIndex].RootFolder, m_Service, this.GetFullPath(), this.GetOwner(), this.GetDisplayName());
                } catch(Independentsoft.Exchange.ServiceRequestException e) {
                    switch(e.ResponseCode) {
                        case "ErrorImpersonateUserDenied":
                            m_Service.ExchangeImpersonation = null;
                            return null;
                        default:
                            throw e;
                    }
                } catch(System.Net.WebException e) {
                    Helper.Log("Stauts: " + e.Status + ", Message: " + e.Message);
                }
            }

            // Public folders are opened without impersonation.
            m_Service.ExchangeImpersonation = null;
            return new MailBoxEnumerator(this.m_PublicFolderResult.Folders[m_FolderIndex], m_Service, this.GetFullPath(), GetOwner(), this.GetDisplayName());
        }

        /// <summary>
        /// Gets the "Enumerated Path" of the given Exchange element.
        /// 
        /// The enumerated path is the path used as header of all the
        /// child elements listed in a call to GetFullPath(). This "header" indicates
        /// where the given entity belongs to, without aswering its exact location.
        /// 
        /// E.g.: the C:\Dir1\??\* request is used to indicate the full contents of
        /// the directory C:\Dir\1 without indicating C:\Dir1 actual device attributes:
        /// this is enumerated path.
        /// 
        /// Other examples:
        /// "\\Domain\Groups" is the enumerated path for all group entities
        /// "HKEY_CURRENT_USER\Software" is the enumerated path for all software keys
        /// </summary>
        /// <returns>Name path this element is an Exchange</returns>
        public string GetEnumeratedPath() {
            // This value is the same for every entry, since it consists of the prefix and the
            // service URL.
            return Exchange.Constants.cExchangePrefix + m_Service.Url;
        }

        public long GetSize() {
            return 0;
        }

        public long GetPlainSize() {
            return 0;
        }

        /// <summary>
        /// Gets the name of the current exchange object being enumerated.
        /// </summary>
        /// <returns>Mailbox address or name of public folder</returns>
        public string GetObjectName() {
            if(!m_FinishedMailboxes) {
                return m_Addresses[m_AddressIndex];
            } else if(!m_FinishedArchiveRoot) {
                // The suffix keeps archive names distinct from the mailbox of the same address.
                return m_MailboxesArchive[m_ArchiveIndex].MailAddress + " (Archive)";
            } else {
                return m_PublicFolderResult.Folders[m_FolderIndex].DisplayName;
            }
        }

        public string GetFullPath() {
            return GetEnumeratedPath() + Constants.cDelimiter + GetObjectName();
        }

        public string GetDisplayName() {
            if(!m_FinishedMailboxes) {
                return m_Addresses[m_AddressIndex];
            } else if(!m_FinishedArchiveRoot) {
                return m_MailboxesArchive[m_ArchiveIndex].MailAddress + " (Archive)";
            } else {
                return m_PublicFolderResult.Folders[m_FolderIndex].DisplayName;
            }
        }

        public bool IsCompressed() {
            return false;
        }

        public bool IsFolder() {
            return true;
        }

        public bool IsLink() {
            return false;
        }

        public bool IsHidden() {
            return false;
        }

        public bool IsReadOnly() {
            // Read-only means the folder can be read but neither modified nor deleted. Only public
            // folders have rights; mailboxes and archives are not read-only.
            if(!m_FinishedArchiveRoot) {
                return false;
            }
            Independentsoft.Exchange.Folder _Folder = m_PublicFolderResult.Folders[m_FolderIndex];
            return (!_Folder.EffectiveRights.Delete && !_Folder.EffectiveRights.Modify && _Folder.EffectiveRights.Read);
        }

        public long LastAccessDate() {
            return Constants.cInvalidFileTime;
        }

        public long LastChangeDate() {
            return Constants.cInvalidFileTime;
        }

        public long CreationTime() {
            return Constants.cInvalidFileTime;
        }

        /// <summary>
        /// Return a .NET compatible Enumerator object
        /// </summary>
        /// <returns>DotNetEnumerator object (Microsoft.NET Framework interface)</returns>
        public IDotNetEnumerator GetEnumerator() {
            return new DotNetEnumerator(this);
        }

        public string GetAuthenticatedUserName() {
            // The process-wide flag is set by the default-credentials constructor; an instance
            // with its own user name reports that one.
            if(Global.UseDefaultCredentials && m_Username == null) {
                return Environment.UserName;
            } else {
                return m_Username;
            }
        }
    }
}
