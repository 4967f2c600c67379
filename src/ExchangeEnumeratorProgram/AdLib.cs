namespace ExchangeEnumeratorProgram
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;

    using Cysaren.Enumerators.Exchange;

    /// <summary>
    /// Functions for interacting with Active Directory
    /// </summary>
    public static class AdLib
    {
        /// <summary>
        /// Domains within which active directory was searched
        /// </summary>
        private static Collection<string> m_Domains;

        /// <summary>
        /// Regular expression for system mail addresses
        /// </summary>
        private const string cSystemMailMailAddressRegex = @"(?:(?:-[0-9a-fA-F]{4}){3}-)|(?:healthmailbox[0-9a-fA-F]{16})";

        /// <summary>
        /// Search Query for LDAP which is very fast (Advantage: only one query for all mailboxes)
        /// </summary>
        private const string cLdapQueryMailboxes = @"(&(objectClass=user)(homeMDB=*)(!(cn=HealthMailbox*))(!(cn=SystemMailbox*)))";

        /// <summary>
        /// Gets a list of all object classes 
        /// </summary>
        /// <returns>List of all mail addresses in Active Directory</returns>
        public static List<ObjectClass> GetMailboxes(string pSearchQuery, string pUsername = null, string pPassword = null, System.DirectoryServices.SearchScope pSearchScope = System.DirectoryServices.SearchScope.Subtree)
        {
            // List of object classes
            var objectClasses = new List<ObjectClass>();

            // directory
            using (DirectoryEntry directoryEntry = GetDirectoryEntry(pSearchQuery, pUsername, pPassword))

            // set up DirectorySearcher
            using (DirectorySearcher ds = new DirectorySearcher(cLdapQueryMailboxes))
            {
                // properties to load
                ds.PropertiesToLoad.Add("mail");
                // Owner lookups need the account name and SID, so they are fetched with the
                // address to spare a second query.
                ds.PropertiesToLoad.Add("samaccountname");
                ds.PropertiesToLoad.Add("objectSid");
                ds.PropertiesToLoad.Add("whenChanged");
                ds.PropertiesToLoad.Add("whenCreated");

                // with LDAP we only have one self defined search
                ds.SearchRoot = directoryEntry;

                // sets page size for paged search
                ds.PageSize = 10000;

                // sets search scope
                ds.SearchScope = pSearchScope;

                // FindAll runs the paged search, so large result sets are fetched in pages of the
                // size set above.
                SearchResultCollection searchResults;
                try
                {
                    // Queries DirectoryEntry for results...
                    searchResults = ds.FindAll();
                }
                catch (DirectoryServicesCOMException e)
                {
                    // bei mehr als 10.000 Ergebnissen kommt DirectoryServicesCOMException mit ErrorCode 8333
                    if (e.ExtendedError == 8333)
                    {
                        // wenn Fehler, werden die bis hier hin gefundenen Objekte zurück gegeben
                        return objectClasses;
                    }
                    // Any other directory error reaches the caller unchanged.
                    throw;
                }

                // iterate all returned entries...
                using (searchResults)
                foreach (SearchResult searchResult in searchResults)
                {
                    // Entries without mail are skipped, so results hold only objects with a
                    // primary address that is not a system address.
                    if (searchResult.Properties.Contains("mail"))
                    {
                        string primaryAddress = GetPrimaryMailboxAddress(searchResult);

                        // skip system mails
                        if (primaryAddress != null)
                        {
                            // simple: just use what ldap search returns without further analysis...
                            var objectClass = new ObjectClass();
                            // The "SMTP:" prefix is removed so the value can be used as a plain
                            // address.
                            objectClass.Mail = RemoveSmtp(primaryAddress);

                            if (searchResult.Properties["samaccountname"].Count > 0)
                            {
                                objectClass.SamAccountName = searchResult.Properties["samaccountname"][0].ToString();
                            }

                            if (searchResult.Properties["objectSid"].Count > 0)
                            {
                                // The binary SID is turned into its string form, which the
                                // enumerator returns as owner when SIDs are requested.
                                objectClass.Sid = new SecurityIdentifier((byte[])searchResult.Properties["objectSid"][0], 0).ToString();
                            }

                            DateTime dtValue;
                            // Dates that do not parse are left at the DateTime default rather than
                            // failing the entry.
                            if (searchResult.Properties.Contains("whenCreated") && DateTime.TryParse(searchResult.Properties["whenCreated"][0].ToString(), out dtValue))
                            {
                                objectClass.WhenCreated = dtValue;
                            }

                            if (searchResult.Properties.Contains("whenChanged") && DateTime.TryParse(searchResult.Properties["whenChanged"][0].ToString(), out dtValue))
                            {
                                objectClass.WhenChanged = dtValue;
                            }

                            objectClasses.Add(objectClass);
                        }
                    }
                }
            }

            return objectClasses;
        }

        /// <summary>
        /// Removes all "SMTP:" from an address
        /// </summary>
        /// <param name="pAddress">Input mail address</param>
        /// <returns>Cleaned mail address</returns>
        private static string RemoveSmtp(string pAddress)
        {
            // Every "SMTP:" in the string is removed, in any case, not only a leading one.
            return Regex.Replace(pAddress, "SMTP:", string.Empty, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Queries Active Directory for existing mail boxes
        /// </summary>
        /// <param name="pSearchQuery">LDAP query to retrieve addresses</param>
        /// <param name="pUsername">Username</param>
        /// <param name="pPassword">Password</param>
        /// <returns>true if mail box exists in subtree of Active Directory</returns>
        public static bool MailboxExistInSubtree(string pSearchQuery, string pUsername = null, string pPassword = null, System.DirectoryServices.SearchScope pSearchScope = System.DirectoryServices.SearchScope.Subtree)
        {
            // directory
            using (DirectoryEntry directoryEntry = GetDirectoryEntry(pSearchQuery, pUsername, pPassword))

            // set up DirectorySearcher
            using (DirectorySearcher ds = new DirectorySearcher(cLdapQueryMailboxes))
            {
                // properties to load
                ds.PropertiesToLoad.Add("mail");

                // with LDAP we only have one self defined search
                ds.SearchRoot = directoryEntry;

                // sets search scope
                ds.SearchScope = pSearchScope;

                // The answer is whether any non-system mailbox exists under the given node.
                SearchResultCollection results;
                try
                {
                    // Queries DirectoryEntry for results...
                    results = ds.FindAll();
                }
                catch (DirectoryServicesCOMException e)
                {
                    // bei mehr als 10.000 Ergebnissen kommt DirectoryServicesCOMException mit ErrorCode 8333
                    if (e.ExtendedError == 8333)
                    {
                        // wenn Fehler, wird false zurück gegeben
                        return false;
                    }

                    // Other directory errors reach the caller; only the code above yields false.
                    throw;
                }

                // The first hit that carries an address other than a system one decides; no such
                // hit means the subtree holds no mailbox.
                using (results)
                foreach (SearchResult result in results)
                {
                    if (result.Properties.Contains("mail") && GetPrimaryMailboxAddress(result) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets directory entry
        /// </summary>
        /// <param name="pSearchQuery">Search query</param>
        /// <param name="pUsername">Username</param>
        /// <param name="pPassword">Password</param>
        /// <returns>Directory entry</returns>
        private static DirectoryEntry GetDirectoryEntry(string pSearchQuery, string pUsername = null, string pPassword = null)
        {
            DirectoryEntry directoryEntry;
            // Credentials are used only when both are given; otherwise the bind runs under the
            // current process identity.
            if (pUsername != null && pPassword != null)
            {
                // Only the user name is logged, never the password.
                Helper.Log("Trying to access directory: " + pSearchQuery + ", " + pUsername);
                // The query is taken as a distinguished name or domain and prefixed with the LDAP
                // scheme.
                directoryEntry = new DirectoryEntry("LDAP://" + pSearchQuery, pUsername, pPassword);
            }
            else
            {
                Helper.Log("Trying to access directory: " + pSearchQuery + " without credentials.");
                directoryEntry = new DirectoryEntry("LDAP://" + pSearchQuery);
            }

            return directoryEntry;
        }

        /// <summary>
        /// Gets primary mailbox address of a given search result
        /// </summary>
        /// <param name="pSearchResult">Search results from ldap search</param>
        /// <returns>Primary mailbox address or null if not found</returns>
        private static string GetPrimaryMailboxAddress(SearchResult pSearchResult)
        {
            // only one...
            if (pSearchResult.Properties["mail"].Count == 0)
            {
                // Only the first value of the mail attribute is checked; others are ignored.
                return null;
            }

            // Addresses matching the system pattern yield null, which callers treat as "no
            // mailbox".
            string found = pSearchResult.Properties["mail"][0].ToString();
            if (!string.IsNullOrEmpty(found) && !Regex.IsMatch(found, cSystemMailMailAddressRegex, RegexOptions.IgnoreCase))
            {
                // Trim runs only after the check, so the pattern sees the untrimmed value.
                return found.Trim();
            }

            return null;
        }

        /// <summary>
        /// Gets a list of all object classes from all domains and all servers at once
        /// </summary>
        /// <param name="pUsername">Username to use</param>
        /// <param name="pPassword">Password to use</param>
        /// <returns>List of all object classes in Active Directory over all domains</returns>
        public static List<ObjectClass> GetAllMailboxes(string pUsername = null, string pPassword = null)
        {
            // The same mailbox found through two domains is added twice; no duplicates are
            // removed.
            var xAdObjects = new List<ObjectClass>();

            // Each domain name serves as the search root, so every domain is queried separately.
            foreach (var domain in GetDomains(pUsername, pPassword))
            {
                var xFound = GetMailboxes(domain, pUsername, pPassword, System.DirectoryServices.SearchScope.Subtree);
                xAdObjects.AddRange(xFound);

                Helper.Log("Found " + xFound.Count + " mail addresses in domain " + domain);
            }

            Helper.Log("Found " + xAdObjects.Count + " mail addresses in total over all domains.");

            return xAdObjects;
        }

        /// <summary>
        /// Gets a list of all domains within Active Directory
        /// </summary>
        /// <param name="pUsername">Username</param>
        /// <param name="pPassword">Password</param>
        /// <returns>List of available domains</returns>
        public static Collection<string> GetDomains(string pUsername = null, string pPassword = null)
        {
            // do not process this a second time
            if (m_Domains != null)
            {
                // The domain list is cached for the process lifetime, including the credentials of
                // the first caller; later credentials do not change it.
                return m_Domains;
            }

            // The list is kept only once the forest queries are done, so if they throw, later
            // calls try again.
            var domains = new Collection<string>();

            // get current forest, trust relationship and domains
            var currentForest = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain.GetComputerDomain().Name)).Forest;
            // The current forest is found through the computer's own domain and without the given
            // credentials.
            var forestTrust = currentForest.GetAllTrustRelationships();

            // check for domains in current schema
            foreach (var currentDomain in currentForest.Domains)
            {
                domains.Add(currentDomain.ToString());
                Helper.Log("Found Domain '" + currentDomain + "' in CURRENT forest '" + currentForest.Name + "'");
            }

            // now check for trusted forests and their domains
            List<TrustRelationshipInformation> trustedForests = forestTrust.Cast<TrustRelationshipInformation>().ToList();
            Helper.Log("Found TRUSTED forests: " + trustedForests.Count());
            foreach (TrustRelationshipInformation trustedForest in trustedForests)
            {
                Helper.Log("TRUSTED Forest: " + trustedForest.TargetName);
                Forest forest;
                try
                {
                    // Trusted forests are opened with the given credentials, which may not be
                    // valid there.
                    forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, trustedForest.TargetName, pUsername, pPassword));
                }
                catch (Exception e)
                {
                    // we don't know the password of the trusted forest, so we cannot connect to it...
                    Helper.Log("Could not get domains from trusted forest " + trustedForest.TargetName + e.Message);

                    // Logon failure, unknown forest and failed operation skip only that forest;
                    // other errors stop the whole lookup.
                    if (e is System.Security.Authentication.AuthenticationException)
                    {
                        continue;
                    }

                    if (e is ActiveDirectoryObjectNotFoundException)
                    {
                        continue;
                    }

                    if (e is ActiveDirectoryOperationException)
                    {
                        continue;
                    }

                    // The exception is rethrown and nothing is kept.
                    throw;
                }

                foreach (var domain in forest.Domains)
                {
                    domains.Add(domain.ToString());
                    Helper.Log("Found Domain '" + domain + "' in TRUSTED forest '" + forest.Name + "'");
                }
            }

            m_Domains = domains;
            return m_Domains;
        }

        /// <summary>
        /// Gets a property from Active Directory by the given mail address
        /// </summary>
        /// <param name="pAddress">Search mail address</param>
        /// <param name="pPropertyName">Requested property</param>
        /// <param name="pUsername">Username</param>
        /// <param name="pPassword">Password</param>
        /// <returns>Requested property</returns>
        public static string GetValueByMailbox(string pAddress, string pPropertyName, string pUsername = null, string pPassword = null)
        {
            // An empty string, not null, means nothing was found in any domain.
            var xValue = string.Empty;

            foreach (var xDomain in GetDomains(pUsername, pPassword))
            {
                DirectoryEntry directoryEntry;
                // Same credential rule as in GetDirectoryEntry: both values are needed to bind
                // with credentials.
                if (pUsername != null && pPassword != null)
                {
                    directoryEntry = new DirectoryEntry("LDAP://" + xDomain, pUsername, pPassword);
                }
                else
                {
                    directoryEntry = new DirectoryEntry("LDAP://" + xDomain);
                }

                // directory
                using (directoryEntry)
                {
                    // query by mail address
                    var xQuery = "(&(mail=" + EscapeLdapFilterValue(pAddress) + "))";

                    // set up DirectorySearcher
                    using (var xDs = new DirectorySearcher(xQuery))
                    {
                        xDs.SearchRoot = directoryEntry;
                        xDs.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                        xDs.PropertiesToLoad.Add(pPropertyName);

                        // Domains are tried in list order; the first domain whose hit carries the
                        // property wins.
                        var xResult = xDs.FindOne();
                        if (xResult != null)
                        {
                            var xProperties = xResult.Properties;
                            if (xProperties.Contains(pPropertyName))
                            {
                                xValue = xProperties[pPropertyName][0].ToString();
                                // A hit without the property does not stop the search; later
                                // domains are still tried.
                                break;
                            }
                        }
                    }
                }
            }

            return xValue;
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter
        /// </summary>
        /// <param name="pValue">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeLdapFilterValue(string pValue)
        {
            // Null is passed through, so the filter then holds an empty mail clause.
            if (pValue == null)
            {
                return pValue;
            }

            // Each special filter character becomes a backslash and two hex digits; for example
            // "a*b" becomes "a\2ab", so the value cannot widen or break the filter.
            var builder = new StringBuilder();
            foreach (char character in pValue)
            {
                switch (character)
                {
                    case '\\':
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets a list of all object classes
        /// </summary>
        /// <param name="pDistinguishedName">Distinguished name from which to start</param>
        /// <param name="pSearchScope">Search scope (one level, sub level, base)</param>
        /// <param name="pUsername">Username</param>
        /// <param name="pPassword">Password</param>
        /// <returns>List of object classes</returns>
        public static List<ObjectClass> GetObjectClasses(string pDistinguishedName, System.DirectoryServices.SearchScope pSearchScope, string pUsername = null, string pPassword = null)
        {
            // List of object classes
            var xObjectClasses = new List<ObjectClass>();

            // directory
            using (var directoryEntry = GetDirectoryEntry(pDistinguishedName, pUsername, pPassword))

            // set up DirectorySearcher
            using (DirectorySearcher ds = new DirectorySearcher(cLdapQueryMailboxes))
            {
                // query for all objects except system mailboxes
                ds.Filter = "(&(objectClass=*)(!(cn=HealthMailbox*))(!(cn=SystemMailbox*)))"; 
                // The filter set above replaces the mailbox filter given to the constructor, so
                // every object type is returned.
                ds.SearchRoot = directoryEntry;

                // properties to load
                ds.PropertiesToLoad.Add("distinguishedName");
                // The category is read for the element type: a category starting "CN=Person" marks
                // the entry as a user.
                ds.PropertiesToLoad.Add("objectcategory");
                ds.PropertiesToLoad.Add("name");
                ds.PropertiesToLoad.Add("mail");
                ds.PropertiesToLoad.Add("samaccountname");
                ds.PropertiesToLoad.Add("whenChanged");
                ds.PropertiesToLoad.Add("whenCreated");
                ds.PropertiesToLoad.Add("objectSid");

                // sets search scope
                ds.SearchScope = pSearchScope;

                // sets page size for paged search, as in GetMailboxes
                ds.PageSize = 10000;

                SearchResultCollection xAllResults;
                try
                {
                    // Zeigt Ergebnisse an
                    xAllResults = ds.FindAll();
                }
                catch (DirectoryServicesCOMException e)
                {
                    // bei mehr als 10.000 Ergebnissen kommt DirectoryServicesCOMException mit ErrorCode 8333
                    if (e.ExtendedError == 8333)
                    {
                        // wenn Fehler, werden die bis hier hin gefundenen Objekte zurück gegeben
                        return xObjectClasses;
                    }
                    // Any other directory error reaches the caller unchanged.
                    throw;
                }

                // iterate all returned entries...
                using (xAllResults)
                foreach (SearchResult xResult in xAllResults)
                {
                    ResultPropertyCollection xProperties = xResult.Properties;
                    // Entries missing a distinguished name or name are left out, since display and
                    // child search need both.
                    if (xProperties.Contains("distinguishedName") && xProperties.Contains("name"))
                    {
                        // Let's use what AD returns without further analysis...
                        var objectClass = new ObjectClass(xProperties["distinguishedName"][0].ToString(), xProperties["name"][0].ToString());

                        string primaryAddress;
                        if (xProperties.Contains("mail"))
                        {
                            primaryAddress = GetPrimaryMailboxAddress(xResult);
                            // This repeats the check already made inside GetPrimaryMailboxAddress;
                            // Mail stays null for system addresses.
                            if (!string.IsNullOrEmpty(primaryAddress) && !Regex.IsMatch(primaryAddress, cSystemMailMailAddressRegex, RegexOptions.IgnoreCase))
                            {
                                objectClass.Mail = RemoveSmtp(primaryAddress);
                            }
                        }

                        if (xProperties.Contains("samaccountname"))
                        {
                            objectClass.SamAccountName = xProperties["samaccountname"][0].ToString();
                        }

                        if (xProperties.Contains("objectcategory"))
                        {
                            objectClass.ObjectCategory = xProperties["objectcategory"][0].ToString();
                        }

                        DateTime dtValue;
                        // Dates that do not parse keep the DateTime default.
                        if (xProperties.Contains("whenCreated") && DateTime.TryParse(xProperties["whenCreated"][0].ToString(), out dtValue))
                        {
                            objectClass.WhenCreated = dtValue;
                        }

                        if (xProperties.Contains("whenChanged") && DateTime.TryParse(xProperties["whenChanged"][0].ToString(), out dtValue))
                        {
                            objectClass.WhenChanged = dtValue;
                        }

                        if (xProperties.Contains("objectSid"))
                        {
                            // The binary SID is converted to its string form for owner display.
                            objectClass.Sid = new SecurityIdentifier((byte[])xResult.Properties["objectSid"][0], 0).ToString();
                        }

                        xObjectClasses.Add(objectClass);
                    }
                }
            }

            return xObjectClasses;
        }
    }
}
