namespace Cysaren.Enumerators.Exchange
{
    using Independentsoft.Exchange;

    /// <summary>
    /// Archive of a mailbox
    /// </summary>
    public class MailboxArchive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MailboxArchive"/> class.
        /// </summary>
        /// <param name="pMailAddress">Address of the mailbox</param>
        /// <param name="pRootFolder">Root folder of the archive</param>
        public MailboxArchive(string pMailAddress, Folder pRootFolder)
        {
            this.MailAddress = pMailAddress;
            this.RootFolder = pRootFolder;
        }

        /// <summary>
        /// Gets the address of the mailbox
        /// </summary>
        public string MailAddress { get; private set; }

        /// <summary>
        /// Gets the root folder of the archive
        /// </summary>
        public Folder RootFolder { get; private set; }

        /// <summary>
        /// Checks whether the address has an archive whose root can be read
        /// </summary>
        /// <param name="pService">Exchange web service</param>
        /// <param name="pMailAddress">Address of the mailbox</param>
        /// <returns>true if the archive root can be read</returns>
        public static bool Exists(Service pService, string pMailAddress)
        {
            try
            {
                pService.GetFolder(new StandardFolderId(StandardFolder.ArchiveMsgFolderRoot, new Mailbox(pMailAddress)));
                return true;
            }
            catch (ServiceRequestException)
            {
                return false;
            }
        }
    }
}
