namespace Cysaren.Enumerators.Exchange
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Helper functions of the Exchange enumerators
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Writes a message to the trace listeners
        /// </summary>
        /// <param name="pMessage">Message to write</param>
        public static void Log(string pMessage)
        {
            Trace.WriteLine(pMessage);
        }

        /// <summary>
        /// Nothing in this program requests cancellation
        /// </summary>
        /// <returns>false</returns>
        public static bool CancellationPending()
        {
            return false;
        }

        /// <summary>
        /// Converts a date to UTC FILETIME
        /// </summary>
        /// <param name="pDate">Date to convert</param>
        /// <returns>FILETIME, or cInvalidFileTime for a date that has none</returns>
        public static long ToFileTime(DateTime pDate)
        {
            return pDate.Year < 1601 ? Constants.cInvalidFileTime : pDate.ToFileTimeUtc();
        }

        /// <summary>
        /// Gets the EWS URL of an Exchange server
        /// </summary>
        /// <param name="pHostname">Host name, e.g. mail.contoso.com</param>
        /// <returns>URL, e.g. https://mail.contoso.com/EWS/Exchange.asmx</returns>
        public static string GetExchangeUrl(string pHostname)
        {
            return "https://" + pHostname + "/EWS/Exchange.asmx";
        }
    }
}
