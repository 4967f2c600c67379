namespace ExchangeEnumeratorProgram
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using Cysaren.Enumerators;

    /// <summary>
    /// Enumerator flags
    /// </summary>
    // Don't change content as it is used for COM!
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Lower Case because of Delphhi Interface equivalent")]
    [ComVisible(true)]
    [Guid("43BD9799-6EA9-4326-BA9C-A90D4B462A74")]
    [Flags]
    public enum HierarchicalEnumeratorFlags
    {
        /// <summary>
        /// No flags set
        /// </summary>
        heoNone = 0,

        /// <summary>
        /// Follow links
        /// </summary>
        heoFollowLinks = 1,

        /// <summary>
        /// Track Hard Links/ADSs
        /// </summary>
        heoTrackHardLinksAndADS = 2,

        /// <summary>
        /// Size on storage
        /// </summary>
        heoSizeOnStorage = 4,

        /// <summary>
        /// No caching
        /// </summary>
        heoNoCaching = 8,

        /// <summary>
        /// Ignore item attributes
        /// </summary>
        heoIgnoreItemAttributes = 16,

        /// <summary>
        /// Use backup privilege
        /// </summary>
        heoUseBackupPrivilege = 32,

        /// <summary>
        /// Legacy mode
        /// </summary>
        heoLegacy = 64,

        /// <summary>
        /// No recursion
        /// </summary>
        heoNoRecursive = 128,

        /// <summary>
        /// Include AD Structures
        /// </summary>
        heoIncludeADStructure = 256,

        /// <summary>
        /// Take owner with Sid
        /// </summary>
        heoSidForOwner = 512,
    }

    /// <summary>
    /// Element type
    /// </summary>
    // Don't change content as it is used for COM!
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Lower Case because of Delphhi Interface equivalent")]
    [ComVisible(true)]
    [Guid("F0471780-1319-4d09-8F9C-00C7063C9DBE")]
    [Flags]
    public enum TElementType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        None = 0,

        /// <summary>
        /// File
        /// </summary>
        File = 1,

        /// <summary>
        /// Folder
        /// </summary>
        Folder = 2,

        /// <summary>
        /// Domain
        /// </summary>
        Domain = 3,

        /// <summary>
        /// Organizational Unit
        /// </summary>
        OrganizationalUnit = 4,

        /// <summary>
        /// User
        /// </summary>
        User = 5,

        /// <summary>
        /// Container
        /// </summary>
        Container = 6,

        /// <summary>
        /// Mailbox
        /// </summary>
        Mailbox = 7,

        /// <summary>
        /// Mail
        /// </summary>
        Mail = 8,

        /// <summary>
        /// Appointment
        /// </summary>
        Appointment = 9,

        /// <summary>
        /// Contact
        /// </summary>
        Contact = 10,

        /// <summary>
        /// Document
        /// </summary>
        Document = 11,

        /// <summary>
        /// Task
        /// </summary>
        Task = 12,
    }

    /// <summary>
    /// ViewType of Hierarchical Path
    /// </summary>
    // Don't change content as it is used for COM!
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32")]
    public enum ViewType : byte
    {
        /// <summary>
        /// Name of item
        /// </summary>
        vt_Name = 0,

        /// <summary>
        /// Full path of item
        /// </summary>
        vt_FullPath = 1,

        /// <summary>
        /// Logical Size
        /// </summary>
        vt_Size = 2,
        
        /// <summary>
        /// Allocated Size
        /// </summary>
        vt_Alloc = 3,
        
        /// <summary>
        /// Percent = Alloc/Size
        /// </summary>
        vt_Percent = 4,
        
        /// <summary>
        /// Wasted = Alloc - Size
        /// </summary>
        vt_Wasted = 5,
        
        /// <summary>
        /// Cluster * (Size/Cluster + 1)
        /// </summary>
        vt_CDSize = 6,
        
        /// <summary>
        /// Files
        /// </summary>
        vt_Files = 7,
        
        /// <summary>
        /// Folders
        /// </summary>
        vt_Folders = 8,
        
        /// <summary>
        /// Date of Last change
        /// </summary>
        vt_LastChange = 9,
        
        /// <summary>
        /// Date of Last access
        /// </summary>
        vt_LastAccess = 10,
        
        /// <summary>
        /// Creation Date
        /// </summary>
        vt_CreationDate = 11,
        
        /// <summary>
        /// Owner
        /// </summary>
        vt_Owner = 12,
        
        /// <summary>
        /// Attribute
        /// </summary>
        vt_Attributes = 13,
        
        /// <summary>
        /// Element Type 
        /// </summary>
        vt_FileType = 14,
        
        /// <summary>
        /// Extension
        /// </summary>
        vt_Extension = 15,
        
        /// <summary>
        /// Path without name
        /// </summary>
        vt_PathWithoutName = 16,

        /// <summary>
        /// Compression Rate for NTFS compressed items
        /// </summary>
        vt_CompressionRate = 17,

        /// <summary>
        /// Permissions
        /// </summary>
        vt_Permissions = 18,
        
        /// <summary>
        /// Direcrory level
        /// </summary>
        vt_DirLevel = 19,
        
        /// <summary>
        /// Averae File size in a directory
        /// </summary>
        vt_AverageFileSize = 20,
        
        /// <summary>
        /// Version
        /// </summary>
        vt_Version = 21,
        
        /// <summary>
        /// Error Message
        /// </summary>
        vt_Error = 22,
        
        /// <summary>
        /// Annotation
        /// </summary>
        vt_Annotation = 23,
        
        /// <summary>
        /// Title
        /// </summary>
        vt_TitleOfScan = 24,
        
        /// <summary>
        /// Current Date
        /// </summary>
        vt_CurrentDate = 25,
        
        /// <summary>
        /// Number of Hard links
        /// </summary>
        vt_Hardlinks = 26,
        
        /// <summary>
        /// Number of Alternate Data Streams
        /// </summary>
        vt_ADS = 27,
        
        /// <summary>
        /// MD5
        /// </summary>
        vt_MD5 = 28,
        
        /// <summary>
        /// Full Name of owner
        /// </summary>
        vt_UserFullName = 29,
        
        /// <summary>
        /// Comment of user
        /// </summary>
        vt_UserComment = 30,
        
        /// <summary>
        /// Author of Office Document
        /// </summary>
        vt_OfficeAuthor = 31,
        
        /// <summary>
        /// Last Save Date of Office document
        /// </summary>
        vt_OfficeLastSaveDate = 32,
        
        /// <summary>
        /// Difference in size to last scan
        /// </summary>
        vt_SizeChange = 33,
        
        /// <summary>
        /// Difference in percent to last scan
        /// </summary>
        vt_SizeChangePercent = 34,

        /// <summary>
        /// Size change last week
        /// </summary>
        vt_SizeChangeLastWeek = 35,
        
        /// <summary>
        /// Size change last month
        /// </summary>
        vt_SizeChangeLastMonth = 36,

        /// <summary>
        /// Path length
        /// </summary>
        vt_PathLength = 37,

        /// <summary>
        /// SHA256
        /// </summary>
        vt_SHA256 = 38,

        /// <summary>
        /// Permissions are explained for inheritable items
        /// </summary>
        vt_InheritPermissions = 39,

        /// <summary>
        /// Own Permissions
        /// </summary>
        vt_OwnPermissions = 40,

        /// <summary>
        /// Link target
        /// </summary>
        vt_LinkTarget = 41,

        /// <summary>
        /// Change in number of files
        /// </summary>
        vt_FilesChange = 42,

        /// <summary>
        /// File reference number
        /// </summary>
        vt_FRN = 43,

        /// <summary>
        /// User Quota usage
        /// </summary>
        vt_UserQuotaUsage = 44,

        /// <summary>
        /// User quota limit
        /// </summary>
        vt_UserQuotaLimit = 45,
        
        /// <summary>
        /// Long hint for data base
        /// </summary>
        vt_LongHintText = 46,

        /// <summary>
        /// Cost of element
        /// </summary>
        vt_Cost = 47,

        /// <summary>
        /// Description
        /// </summary>
        vt_Description = 48,
    }

    /// <summary>
    /// Interface for having a ElementType
    /// </summary>
    // Don't change content as it is used for COM!
    [ComVisible(true)]
    [Guid("C23577A5-E77D-4356-8C25-F35BF4CE4562")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHasElementType
    {
        /// <summary>
        /// Function for determining type of element
        /// </summary>
        /// <returns>Element type</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        TElementType GetElementType();
    }
}
