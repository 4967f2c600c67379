namespace ExchangeEnumeratorProgram
{
    using System.Net;
    using System.Runtime.InteropServices;

    using Cysaren.Enumerators;
    using Cysaren.Enumerators.Exchange;
    using Independentsoft.Exchange;

    /// <summary>
    /// Factory the host creates through COM to get an enumerator of an Exchange organisation
    /// </summary>
    [ComVisible(true)]
    [Guid("219A7E9E-3EEE-404A-B87D-C919DF0235CC")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ExchangeEnumerator.EnumeratorFactory")]
    public class EnumeratorFactory : IEnumeratorFactory
    {
        /// <summary>
        /// Creates an enumerator that logs in with the given user
        /// </summary>
        /// <param name="pUsername">Username for Exchange and Active Directory</param>
        /// <param name="pPassword">Password for Exchange and Active Directory</param>
        /// <param name="pIdentifier">Host name or URL of the Exchange server</param>
        /// <param name="pHierarchicalEnumeratorFlags">Flags for operation</param>
        /// <param name="pIdentifierIsUrl">Whether the identifier is a complete URL</param>
        /// <returns>Flat walk of all mailboxes, archives and public folders; with heoIncludeADStructure the walk of the directory tree</returns>
        public IHierarchicalEnumerator createEnumeratorWithCredentials(string pUsername, string pPassword, string pIdentifier, HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, bool pIdentifierIsUrl = false)
        {
            if (!pHierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoIncludeADStructure))
            {
                return new ExchangeEnumerator(pUsername, pPassword, pIdentifier, pIdentifierIsUrl);
            }

            return CreateActiveDirectoryEnumerator(new NetworkCredential(pUsername, pPassword), pUsername, pPassword, pIdentifier, pHierarchicalEnumeratorFlags, pIdentifierIsUrl);
        }

        /// <summary>
        /// Creates an enumerator that runs under the current security context
        /// </summary>
        /// <param name="pIdentifier">Host name or URL of the Exchange server</param>
        /// <param name="pHierarchicalEnumeratorFlags">Flags for operation</param>
        /// <param name="pIdentifierIsUrl">Whether the identifier is a complete URL</param>
        /// <returns>Flat walk of all mailboxes, archives and public folders; with heoIncludeADStructure the walk of the directory tree</returns>
        public IHierarchicalEnumerator createEnumerator(string pIdentifier, HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, bool pIdentifierIsUrl = false)
        {
            if (!pHierarchicalEnumeratorFlags.HasFlag(HierarchicalEnumeratorFlags.heoIncludeADStructure))
            {
                return new ExchangeEnumerator(pIdentifier, pIdentifierIsUrl);
            }

            return CreateActiveDirectoryEnumerator(CredentialCache.DefaultCredentials, null, null, pIdentifier, pHierarchicalEnumeratorFlags, pIdentifierIsUrl);
        }

        /// <summary>
        /// Walk of the directory tree from the first domain, with a service built as ExchangeEnumerator builds its own
        /// </summary>
        private static IHierarchicalEnumerator CreateActiveDirectoryEnumerator(ICredentials pCredentials, string pUsername, string pPassword, string pIdentifier, HierarchicalEnumeratorFlags pHierarchicalEnumeratorFlags, bool pIdentifierIsUrl)
        {
            var service = new Service(pIdentifierIsUrl ? pIdentifier : Helper.GetExchangeUrl(pIdentifier), pCredentials);

            // LDAP://<domain> binds to the root of that domain.
            string domain = AdLib.GetDomains(pUsername, pPassword)[0];
            return new ActiveDirectoryEnumerator(service, new ObjectClass(domain, domain), pHierarchicalEnumeratorFlags, Cysaren.Enumerators.Exchange.Constants.cExchangePrefix + service.Url, pUsername, pPassword);
        }
    }
}
