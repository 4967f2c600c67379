namespace Cysaren.Enumerators
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Compression file status
    /// </summary>
    [ComVisible(true)]
    [Guid("1C62ACCD-74CF-453B-B5BB-A573411939A9")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Lower Case because of Delphhi Interface equivalent")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    [System.Flags]
    public enum CompressionState
    {
        /// <summary>
        /// File is not compressed
        /// </summary>
        ComprNo = 1,

        /// <summary>
        /// File is compressed
        /// </summary>
        ComprYes = 2,

        /// <summary>
        /// File has ADS included
        /// </summary>
        AdsIncluded = 4,
    }
}
