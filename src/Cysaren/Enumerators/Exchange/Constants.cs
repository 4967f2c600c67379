namespace Cysaren.Enumerators.Exchange
{
    using System.Collections.Generic;

    using Independentsoft.Exchange;

    /// <summary>
    /// Constants of the Exchange enumerators; the shared ones are inherited
    /// </summary>
    public class Constants : Cysaren.Enumerators.Constants
    {
        /// <summary>
        /// Number of folders or items asked for in one page
        /// </summary>
        public const int cNumberOfElementsToQuery = 50;

        /// <summary>
        /// Timeout of one request in milliseconds
        /// </summary>
        public const int cRequestTimeout = 100000;

        /// <summary>
        /// Prefix of every enumerated path
        /// </summary>
        public const string cExchangePrefix = "Exchange:";

        /// <summary>
        /// Folder properties the enumerators read
        /// </summary>
        public static readonly IList<PropertyPath> FolderPropertyPaths = FolderPropertyPath.AllPropertyPaths;

        /// <summary>
        /// Item properties the enumerators read
        /// </summary>
        public static readonly IList<PropertyPath> ItemPropertyPaths = ItemPropertyPath.AllPropertyPaths;
    }
}
