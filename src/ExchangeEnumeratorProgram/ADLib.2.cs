/*
 * Looks up mail addresses and account names in Active Directory across every domain of the current
 * forest and of the forests it trusts. GetDomains builds that domain list once and keeps it in a
 * static field shared by all callers. GetAllMailboxes walks each domain through GetMailboxes,
 * keeping primary SMTP addresses and dropping those that match a system-mailbox pattern.
 * GetOwnerByMailbox searches the same domains for the account whose mail attribute matches. Both
 * LDAP searches bind with the given credentials only when both are non-null, and rerun unbound if
 * the bound search throws a directory error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Collections.ObjectModel;
using Cysaren.Enumerators.Exchange;
using System.Text.RegularExpressions;
using System.DirectoryServices.ActiveDirectory;

namespace ExchangeEnumeratorProgram {
    public class ADLib {

        /// <summary>
        /// GetAllMailboxes matches this anywhere in an address, ignoring case: three groups of four
        /// hex digits, each led by a hyphen and followed by a hyphen, or "healthmailbox" plus
        /// sixteen hex digits. Matching addresses are left out.
        /// </summary>
        private const string cSystemMailMailAddressRegex = "(?:(?:-[0-9a-fA-F]{4}){3}-)|(?:healthmailbox[0-9a-fA-F]{16})";
        /// <summary>
        /// Filled by the first GetDomains call that completes, then returned as is to every later
        /// call, whatever credentials that call passes.
        /// </summary>
        private static Collection<string> m_Domains = null;

        /// <summary>
        /// Collects addresses from user objects in pDomain that have homeMDB set and whose cn
        /// starts with neither HealthMailbox nor SystemMailbox.
        /// </summary>
        public static Collection<string> GetMailboxes(string pDomain, string pUsername = null, string pPassword = null) {
            Collection<string> ret = new Collection<string>();

            DirectoryEntry _Root;
            if(pUsername != null && pPassword != null) {
                Helper.Log("Trying to access directory: " + pDomain + ", " + pUsername);
                _Root = new DirectoryEntry("LDAP://" + pDomain, pUsername, pPassword);
            } else {
                Helper.Log("Trying to access directory: " + pDomain + " without credentials.");
                _Root = new DirectoryEntry("LDAP://" + pDomain);
            }

            DirectorySearcher _Searcher = new DirectorySearcher("(&(objectClass=user)(homeMDB=*)(!(cn=HealthMailbox*))(!(cn=SystemMailbox*)))");
            _Searcher.SearchRoot = _Root;
            // A nonzero page size makes FindAll fetch results page by page, so the server's
            // per-query size limit does not cut the list short.
            _Searcher.PageSize = 10000;
            _Searcher.SearchScope = SearchScope.Subtree;

            SearchResultCollection results;
            try {
                results = _Searcher.FindAll();
            } catch(DirectoryServicesCOMException e) {
                Helper.Log(e.ToString());
                Helper.Log("Try without credentials.");
                _Searcher.SearchRoot = new DirectoryEntry("LDAP://" + pDomain);
                results = _Searcher.FindAll();
            }
            // Disposing the result collection releases the unmanaged search handle it holds.
            using(results)
            foreach(SearchResult result in results) {
                ResultPropertyCollection _Properties = result.Properties;
                ResultPropertyValueCollection _ProxyAddresses = _Properties["proxyAddresses"];

                for(int x = 0; x < _ProxyAddresses.Count; x++) {
                    string _Address = _ProxyAddresses[x].ToString();

                    if(_Address.StartsWith("SMTP:")) {
                        _Address = _Address.Replace("SMTP:", "");
                        ret.Add(_Address);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A domain whose lookup throws is logged and skipped, so the list may be partial.
        /// Addresses found in several domains are not deduplicated.
        /// </summary>
        public static List<string> GetAllMailboxes(string pUsername = null, string pPassword = null) {
            List<string> _Mailboxes = new List<string>();
            foreach(string _Domain in GetDomains(pUsername, pPassword)) {
                try {
                    Collection<string> _MailboxesInDomain = GetMailboxes(_Domain, pUsername, pPassword);
                    foreach(string _Mailbox in _MailboxesInDomain) {
                        if(!string.IsNullOrEmpty(_Mailbox)) {
                            if(!Regex.IsMatch(_Mailbox, cSystemMailMailAddressRegex, RegexOptions.IgnoreCase)) {
                                _Mailboxes.Add(_Mailbox);
                            }
                        }
                    }
                    // The count is the running total over all domains so far, not the count for
                    // this domain alone.
                    Helper.Log("Found " + _Mailboxes.Count + " mail addresses in domain " + _Domain);
                } catch(Exception e) {
                    Helper.Log("Could not get mail addresses from domain " + _Domain + ": " + e.Message);
                }
            }
            return _Mailboxes;
        }

        /// <summary>
        /// Adds the domains of the computer's own forest first, then the domains of each trusted
        /// forest. Credentials are used only to open trusted forests, and a trusted forest that
        /// fails to open is logged and skipped.
        /// </summary>
        private static Collection<string> GetDomains(string pUsername = null, string pPassword = null) {
            if(m_Domains != null) {
                return m_Domains;
            }
            // The list is kept only once the forest queries are done, so if they throw, later calls
            // try again.
            Collection<string> _Domains = new Collection<string>();
            // Failures while reading the computer's own forest are not caught here; they
            // propagate, and m_Domains stays null.
            Forest _Forest = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain.GetComputerDomain().Name)).Forest;
            TrustRelationshipInformationCollection _TrustRelations = _Forest.GetAllTrustRelationships();

            foreach(object _Domain in _Forest.Domains) {
                _Domains.Add(_Domain.ToString());
                Helper.Log("Found Domain '" + _Domain + "' in CURRENT forest '" + _Forest.Name + "'");
            }


            IEnumerable<TrustRelationshipInformation> _Trusts = _TrustRelations.Cast<TrustRelationshipInformation>();
            Helper.Log("Found TRUSTED forests: " + _Trusts.Count());
            foreach(TrustRelationshipInformation _Trust in _Trusts) {
                Helper.Log("TRUSTED Forest: " + _Trust.TargetName);
                Forest _TrustedForest;
                try {
                    _TrustedForest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, _Trust.TargetName, pUsername, pPassword));
                } catch(Exception e) {
                    if(e is System.Security.Authentication.AuthenticationException) {
                        Helper.Log("Could not get domains from trusted forest " + _Trust.TargetName + ": Wrong username or password");
                        continue;
                    } else {
                        Helper.Log("Could not get domains from trusted forest: " + e);
                        continue;
                    }
                }                
                foreach(object _Domain in _TrustedForest.Domains) {
                    _Domains.Add(_Domain.ToString());
                    Helper.Log("Found Domain '" + _Domain + "' in TRUSTED forest '" + _TrustedForest.Name + "'");
                }
            }
            m_Domains = _Domains;
            return m_Domains;
        }

        /// <summary>
        /// Domains are searched in list order, and the search stops at the first result that
        /// carries samaccountname. If no domain has a match, the result is an empty string.
        /// </summary>
        public static string GetOwnerByMailbox(string pAddress, string pUsername = null, string pPassword = null) {
            string ret = string.Empty;
            foreach(string _Domain in GetDomains(pUsername, pPassword)) {
                DirectoryEntry _Root;
                if(pUsername != null && pPassword != null) {
                    _Root = new DirectoryEntry("LDAP://" + _Domain, pUsername, pPassword);
                } else {
                    _Root = new DirectoryEntry("LDAP://" + _Domain);
                }
                // The address is escaped, so characters such as * or ( match literally instead of
                // changing the filter: "a*b@x" becomes "a\2ab@x".
                DirectorySearcher _Searcher = new DirectorySearcher("(&(mail=" + EscapeLdapFilterValue(pAddress) + "))");
                _Searcher.SearchRoot = _Root;
                _Searcher.SearchScope = SearchScope.Subtree;

                SearchResult result;
                try {
                    result = _Searcher.FindOne();
                } catch(DirectoryServicesCOMException e) {
                    Helper.Log(e.ToString());
                    Helper.Log("Try without credentials.");
                    _Searcher.SearchRoot = new DirectoryEntry("LDAP://" + _Domain);
                    result = _Searcher.FindOne();
                }

                if(result != null) {
                    ResultPropertyCollection _Properties = result.Properties;
                    if(_Properties.Contains("samaccountname")) {
                        ret = (string)_Properties["samaccountname"][0];
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and two hex
        /// digits; all other characters pass through unchanged. A null or empty value gives an
        /// empty string.
        /// </summary>
        private static string EscapeLdapFilterValue(string pValue) {
            if(string.IsNullOrEmpty(pValue)) {
                return string.Empty;
            }
            StringBuilder _Escaped = new StringBuilder();
            foreach(char _Char in pValue) {
                switch(_Char) {
                    case '\\':
                        _Escaped.Append("\\5c");
                        break;
                    case '*':
                        _Escaped.Append("\\2a");
                        break;
                    case '(':
                        _Escaped.Append("\\28");
                        break;
                    case ')':
                        _Escaped.Append("\\29");
                        break;
                    case '\0':
                        _Escaped.Append("\\00");
                        break;
                    default:
                        _Escaped.Append(_Char);
                        break;
                }
            }
            return _Escaped.ToString();
        }
    }
}
