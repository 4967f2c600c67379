namespace Cysaren.Enumerators
{
    /// <summary>
    /// Constants shared by all enumerators
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Delimiter between the parts of a path
        /// </summary>
        public const string cDelimiter = "\\";

        /// <summary>
        /// Shown where a value is not available
        /// </summary>
        public const string cNotAvailable = "N/A";

        /// <summary>
        /// File time of an entry that has no date
        /// </summary>
        public const long cInvalidFileTime = -1;

        /// <summary>
        /// Cluster size of a CD-ROM
        /// </summary>
        public const int cCdRomClusterSize = 2048;
    }
}
