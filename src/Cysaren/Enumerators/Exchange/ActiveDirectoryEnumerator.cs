namespace Cysaren.Enumerators.Exchange
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Independentsoft.Exchange;
    using ExchangeEnumeratorProgram;

    /// <summary>
    /// Enumerator for a ActiveDirectory
    /// </summary>
    public class ActiveDirectoryEnumerator : IHierarchicalEnumerator, IHasElementType
    {
        /// <summary>
        /// If this one is true all ObjectClasses elements have ben enumerated
        /// </summary>
        private bool m_FinishedObjectClasses;

        /// <summary>
        /// User for Active Directory access
        /// </summary>
        private string m_Username;

        /// <summary>
        /// Password for Active Directory access
        /// </summary>
        private string m_Password;

        /// <summary>
        /// Session to open mailbox
        /// </summary>
        private Service m_Service;

        /// <summary>
        /// List of all addresses to enumerate
        /// </summary>
        private List<string> m_Addresses = new List<string>();

        /// <summary>
        /// List of all object classes to enumerate
        /// </summary>
        private List<ObjectClass> m_ObjectClasses = new List<ObjectClass>();

        /// <summary>
        /// Index of current position in m_Addresses
        /// </summary>
        private int m_AddressIndex = -1;

        /// <summary>
        /// Index of current position in m_ObjectClasses
        /// </summary>
        private int m_ObjectClassIndex = -1;

        /// <summary>
        /// Parent object class (if there's a parent one)
        /// </summary>
        private ObjectClass m_ParentObjectClass;

        /// <summary>
        /// Flags for enumerator
        /// </summary>
        private HierarchicalEnumeratorFlags m_HierarchicalEnumeratorFlags;

        /// <summary>
        /// Path to the parent object 
        /// </summary>
        private string m_ParentPath;

        /// <summary>
        /// If this one is true all mail boxes have been enumerated
        /// </summary>
        private bool m_FinishedMailboxes;

        /// <summary>
        /// List of found mail box archives
        /// </summary>
        private List<ObjectClass> m_ArchiveAddresses = new List<ObjectClass>();

        /// <summary>
        /// If this one is true all archives have been enumerated
        /// </summary>
        private bool m_FinishedArchives;

        /// <summary>
        /// User defined mail addresses
        /// </summary>
        private List<string> m_UserDefinedMailAddresses = new List<string>();

        /// <summary>
        /// Index of last enumerated archive address
        /// </summary>
        private int m_ArchiveIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectoryEnumerator"/> class.
        /// </summary>
        /// <param name="pService">Exchange web service</param>
        /// <param name="pObjectClass">ObjectClass details of enumerated path</param>
        /// <param name="pHierarchicalEnumeratorFlags">Flags for operation</param>
        /// <param name="pParentPath">Parent path that was enumerated</param>
        /// <param name="pUsername">Username to access Active Directory</param>
        /// <param name="pPassword">Password to access Active Directory</param>
        /// <param name="pUserDefinedMailAddresses">User defined email addresses to search for</param>
        public ActiveDirectoryEnumerator(Service pService, ObjectClass pObjectClass, HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, string pParentPath, string pUsername = null, string pPassword = null, List<string> pUserDefinedMailAddresses = null)
        {
            // The service is handed unchanged to every child enumerator and to the mailbox
            // enumerators, so all levels share one session.
            this.m_Service = pService;
            this.m_HierarchicalEnumeratorFlags = pHierarchicalEnumeratorFlags;
            this.m_Username = pUsername;
            this.m_Password = pPassword;
            this.m_ParentObjectClass = pObjectClass;
            this.m_ParentPath = pParentPath;

            // take over user defined mail addresses, if given
            if (pUserDefinedMailAddresses != null)
            {
                // The list is copied so later changes by the caller do not alter what this level
                // filters on; the copy is passed on to each child level.
                this.m_UserDefinedMailAddresses.AddRange(pUserDefinedMailAddresses);
            }

            // get child object classes...
            foreach (var objectClass in AdLib.GetObjectClasses(pObjectClass.DistinguishedName, System.DirectoryServices.SearchScope.OneLevel, this.m_Username, this.m_Password))
            {
                // if there are user defined mail addresses...
                if (this.m_UserDefinedMailAddresses.Count > 0)
                {
                    // get mailboxes within 
                    foreach (var objectClassMailbox in AdLib.GetMailboxes(objectClass.DistinguishedName, this.m_Username, this.m_Password, System.DirectoryServices.SearchScope.Subtree))
                    {
                        // eeach found user defined one as child object class
                        if (this.m_UserDefinedMailAddresses.Contains(objectClassMailbox.Mail))
                        {
                            // One matching mailbox below it is enough: the child is added once.
                            this.m_ObjectClasses.Add(objectClass);
                            break;
                        }
                    }
                }
                else
                {
                    // if found mailbox...
                    if (AdLib.MailboxExistInSubtree(objectClass.DistinguishedName, this.m_Username, this.m_Password, System.DirectoryServices.SearchScope.Subtree))
                    {
                        // ... add child object class to list
                        this.m_ObjectClasses.Add(objectClass);
                    }
                }
            }

            // An entry without a primary address still gets its children listed but adds no
            // mailbox or archive entry of its own.
            if (pObjectClass.Mail != null)
            {
                // At most one address is ever listed per level: the parent's own, so the mailbox
                // phase yields zero or one entry.
                this.m_Addresses.Add(pObjectClass.Mail);
                // The archive check runs here once, at construction, so the later archive phase
                // only reads the list.
                if (MailboxArchive.Exists(this.m_Service, pObjectClass.Mail))
                {
                    // The whole parent is stored rather than the address because the archive entry
                    // needs its mail for the display name and child enumerator.
                    this.m_ArchiveAddresses.Add(pObjectClass);
                }
            }
        }

        /// <summary>
        /// Callback for size calculation
        /// </summary>
        /// <param name="pSizeData">Cumulated sizes information</param>
        /// <param name="pClusterSize">Cluster Size</param>
        public void CalculateObjectSize(ISizeData pSizeData, int pClusterSize)
        {
        }

        /// <summary>
        /// Enumerates to next entry
        /// </summary>
        /// <returns>true if another entry exists</returns>
        public bool Next()
        {
            // Cancellation ends the walk at once; the phase flags stay as they are, so a later
            // call resumes where it stopped.
            if (Helper.CancellationPending())
            {
                return false;
            }

            // if not end of ObjectClasses list reached...
            if (this.m_ObjectClasses != null && this.m_ObjectClassIndex + 1 < this.m_ObjectClasses.Count)
            {
                // .. go to next entry
                this.m_ObjectClassIndex++;
                // Enumeration runs in three phases in fixed order: child directory objects, then
                // the parent's mailbox, then its archive. Each accessor tests the finished flags
                // in the same order to know which list the current index points into.
                return true;
            }

            // if we are here, mark enumeration for object classes as 'finished'...
            this.m_FinishedObjectClasses = true;

            // if mailboxes not finished and end of list is not reached...
            if (!this.m_FinishedMailboxes && this.m_Addresses != null && this.m_AddressIndex + 1 < this.m_Addresses.Count)
            {
                // The flag set above tells every accessor that the object-class index is no longer
                // valid from here on.
                this.m_AddressIndex++;
                return true;
            }

            // we are at the end of mail addresses list, set mailboxes as 'finished'
            this.m_FinishedMailboxes = true;

            // if archives not finished and end of list is not reached...
            if (!this.m_FinishedArchives && this.m_ArchiveAddresses != null && this.m_ArchiveIndex + 1 < this.m_ArchiveAddresses.Count)
            {
                // Reached only after the mailbox phase is done, so accessors fall through to the
                // archive branch.
                this.m_ArchiveIndex++;
                return true;
            }

            // After this every finished flag is true and accessors return their not-available or
            // empty values.
            this.m_FinishedArchives = true;
            return false;
        }

        /// <summary>
        /// Resets enumeration
        /// </summary>
        public void Reset()
        {
            // Reset drops the lists and the parent instead of rewinding, so after it Next returns
            // false until the enumerator is rebuilt.
            this.m_Addresses = new List<string>();
            this.m_ObjectClasses = new List<ObjectClass>();
            this.m_AddressIndex = -1;
            this.m_ObjectClassIndex = -1;
            this.m_FinishedObjectClasses = false;
            this.m_ParentObjectClass = null;
            this.m_ParentPath = null;
            this.m_FinishedMailboxes = false;
            this.m_ArchiveAddresses = new List<ObjectClass>();
            this.m_FinishedArchives = false;
            this.m_ArchiveIndex = -1;
        }

        /// <summary>
        /// Gets owner of entry
        /// </summary>
        /// <returns>Owner</returns>
        public string GetOwner()
        {
            // Before the first Next the index is -1, so this and the other phase-dependent
            // accessors throw if called too early.
            if (!this.m_FinishedObjectClasses)
            {
                // if Sid as Owner queried...
                var owner = this.m_HierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoSidForOwner) ? this.m_ObjectClasses[this.m_ObjectClassIndex].Sid : this.m_ObjectClasses[this.m_ObjectClassIndex].SamAccountName;
                // An empty SID or account name is reported as not available, never as an empty
                // string.
                if (!string.IsNullOrEmpty(owner))
                {
                    return owner;
                }
                else
                {
                    return Constants.cNotAvailable;
                }
            }

            // Mailbox and archive entries belong to the parent, so the owner comes from it; unlike
            // the branch above, a null here is passed through.
            if (!this.m_FinishedMailboxes || !this.m_FinishedArchives)
            {
                // if Sid as Owner queried...
                return this.m_HierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoSidForOwner) ? this.m_ParentObjectClass.Sid : this.m_ParentObjectClass.SamAccountName;
            }

            // Returned only once all three phases are finished.
            return Constants.cNotAvailable;
        }

        /// <summary>
        /// Gets attributes of entry
        /// </summary>
        /// <returns>Entry attributes</returns>
        public FileAttributes GetAttributes()
        {
            // all elements are in fact directories
            return FileAttributes.Directory;
        }

        /// <summary>
        /// Enumerates and returns an enumerator (HierarchicalEnumerator) of actual enumeration
        /// </summary>
        /// <returns>Actual HierarchicalEnumerator</returns>
        public IHierarchicalEnumerator GetChildHierarchicalEnumerator()
        {
            if (!this.m_FinishedObjectClasses)
            {
                // The child gets this entry's full path as its parent path, so names build up into
                // a delimiter-separated tree path.
                return new ActiveDirectoryEnumerator(this.m_Service, this.m_ObjectClasses[this.m_ObjectClassIndex], this.m_HierarchicalEnumeratorFlags, this.GetFullPath(), this.m_Username, this.m_Password, this.m_UserDefinedMailAddresses);
            }

            if (!this.m_FinishedMailboxes)
            {
                // The display name doubles as the mailbox address here, because in this phase it
                // is the parent's mail address.
                return new MailBoxEnumerator(null, this.m_Service, this.m_HierarchicalEnumeratorFlags, this.GetFullPath(), this.m_ParentObjectClass, this.GetDisplayName(), StandardFolder.MailboxRoot);
            }

            // Only the archive phase is left here; it opens the archive root of the same address
            // instead of the mailbox root.
            return new MailBoxEnumerator(null, this.m_Service, this.m_HierarchicalEnumeratorFlags, this.GetFullPath(), this.m_ParentObjectClass, this.m_ArchiveAddresses[this.m_ArchiveIndex].Mail, StandardFolder.ArchiveMsgFolderRoot);
        }

        /// <summary>
        /// Gets full path of enumerated path
        /// </summary>
        /// <returns>Full path of enumerated path</returns>
        public string GetEnumeratedPath()
        {
            return this.m_ParentPath;
        }

        /// <summary>
        /// Gets size of entry
        /// </summary>
        /// <returns>Size of entry</returns>
        public long GetSize()
        {
            // we don't have a size here in the classical way...
            return 0;
        }

        /// <summary>
        /// Gets plain size of entry
        /// </summary>
        /// <returns>Plain size of entry</returns>
        public long GetPlainSize()
        {
            return this.GetSize();
        }

        /// <summary>
        /// Gets name of entry
        /// </summary>
        /// <returns>Name of entry</returns>
        public string GetObjectName()
        {
            return this.GetDisplayName();
        }

        /// <summary>
        /// Gets full path of entry
        /// </summary>
        /// <returns>Full path of entry</returns>
        public string GetFullPath()
        {
            // full path
            return this.GetEnumeratedPath() + Constants.cDelimiter + this.GetObjectName();
        }

        /// <summary>
        /// Gets display name of entry
        /// </summary>
        /// <returns>Display of entry</returns>
        public string GetDisplayName()
        {
            if (!this.m_FinishedObjectClasses)
            {
                var objectClassOfAddress = this.m_ObjectClasses[this.m_ObjectClassIndex];

                // handle domain...
                if (objectClassOfAddress.ElementType == TElementType.Domain)
                {
                    // Domains show as a dotted name; for example "DC=corp,DC=example" becomes
                    // "corp.example".
                    return ObjectClass.DistinguishedNameToDomain(objectClassOfAddress.DistinguishedName);
                }

                // default value
                return objectClassOfAddress.Name;
            }

            // In this phase the name is the plain address, which the child mailbox enumerator also
            // uses to open the mailbox.
            if (!this.m_FinishedMailboxes)
            {
                // default value
                return this.m_Addresses[this.m_AddressIndex];
            }

            // The suffix keeps the archive entry apart from the mailbox entry of the same address
            // within one parent path.
            if (!this.m_FinishedArchives)
            {
                // default value
                return this.m_ArchiveAddresses[this.m_ArchiveIndex].Mail + " (Archive)";
            }

            // Returned once all phases are finished, so the full path then ends in a bare
            // delimiter.
            return string.Empty;
        }

        /// <summary>
        /// Gets information if entry is compressed
        /// </summary>
        /// <returns>true if entry is compressed, default is false.</returns>
        public bool IsCompressed()
        {
            return false;
        }

        /// <summary>
        /// Gets information if entry is folder
        /// </summary>
        /// <returns>true if entry is folder, default is true.</returns>
        public bool IsFolder()
        {
            return true;
        }

        /// <summary>
        /// Gets information if entry is link
        /// </summary>
        /// <returns>true if entry is link, default is false.</returns>
        public bool IsLink()
        {
            return false;
        }

        /// <summary>
        /// Gets information if entry is hidden
        /// </summary>
        /// <returns>true if entry is hidden, default is false.</returns>
        public bool IsHidden()
        {
            return false;
        }

        /// <summary>
        /// Gets information if entry is read-only
        /// </summary>
        /// <returns>true if entry is read-only, default is as string in attributes.</returns>
        public bool IsReadOnly()
        {
            // Attributes are always Directory only, so this is always false.
            return this.GetAttributes().HasFlag(FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Gets last access date of entry
        /// </summary>
        /// <returns>Date in UTC FILETIME</returns>
        public long LastAccessDate()
        {
            // No separate access time is kept; the change time is reported for both.
            return this.LastChangeDate();
        }

        /// <summary>
        /// Gets last change date of entry
        /// </summary>
        /// <returns>Date in UTC FILETIME</returns>
        public long LastChangeDate()
        {
            // Object-class entries use their own dates; mailbox entries use the parent's dates.
            if (!this.m_FinishedObjectClasses)
            {
                return Helper.ToFileTime(this.m_ObjectClasses[this.m_ObjectClassIndex].WhenChanged);
            }

            if (!this.m_FinishedMailboxes)
            {
                return Helper.ToFileTime(this.m_ParentObjectClass.WhenChanged);
            }

            // Archive entries get no dates, unlike mailbox entries.
            return Constants.cInvalidFileTime;
        }

        /// <summary>
        /// Gets creation date of entry
        /// </summary>
        /// <returns>Date in UTC FILETIME</returns>
        public long CreationTime()
        {
            if (!this.m_FinishedObjectClasses)
            {
                return Helper.ToFileTime(this.m_ObjectClasses[this.m_ObjectClassIndex].WhenCreated);
            }

            if (!this.m_FinishedMailboxes)
            {
                return Helper.ToFileTime(this.m_ParentObjectClass.WhenCreated);
            }

            return Constants.cInvalidFileTime;
        }
        
        /// <summary>
        /// Gets a DotNetEnumerator for accessing actual enumeration in a DotNet manner
        /// </summary>
        /// <returns>Actual HierarchicalEnumerator</returns>
        public IDotNetEnumerator GetEnumerator()
        {
            return new DotNetEnumerator(this);
        }

        /// <summary>
        /// Gets type of entry
        /// </summary>
        /// <returns>Type of entry</returns>
        public TElementType GetElementType()
        {
            if (!this.m_FinishedObjectClasses)
            {
                // The type comes from the distinguished name and category; any entry past the
                // first phase counts as a mailbox, archives included.
                return this.m_ObjectClasses[this.m_ObjectClassIndex].ElementType;
            }
            else
            {
                return TElementType.Mailbox;
            }
        }
    }
}
