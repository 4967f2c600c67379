// Stand-in for the framework's System.DirectoryServices (entries, searches and their results),
// answering from the LDIF directory in Directory.cs. Mono's own assembly cannot bind the
// serverless paths the project uses, such as LDAP://DC=contoso,DC=com or LDAP://contoso.com.
namespace System.DirectoryServices
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Scope of a search below its root
    /// </summary>
    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    /// <summary>
    /// An entry of the directory, bound by its path: LDAP:// and a distinguished name, or a dotted
    /// domain name for that domain's root
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        public DirectoryEntry(string pPath)
        {
            string name = pPath.Substring("LDAP://".Length);
            this.DistinguishedName = name.Contains("=") ? name : LdifDirectory.DomainRoot(name);
        }

        public DirectoryEntry(string pPath, string pUsername, string pPassword)
            : this(pPath)
        {
        }

        internal string DistinguishedName { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A search of the directory below a root
    /// </summary>
    public class DirectorySearcher : IDisposable
    {
        /// <summary>
        /// Extended error of a search root the directory does not hold (no such object)
        /// </summary>
        private const int cNoSuchObject = 8240;

        public DirectorySearcher(string pFilter)
        {
            this.Filter = pFilter;
            this.PropertiesToLoad = new StringCollection();
            this.SearchScope = SearchScope.Subtree;
        }

        public string Filter { get; set; }

        public DirectoryEntry SearchRoot { get; set; }

        /// <summary>
        /// Attributes to return; all when empty
        /// </summary>
        public StringCollection PropertiesToLoad { get; private set; }

        /// <summary>
        /// Results come in one answer here, so the page size changes nothing
        /// </summary>
        public int PageSize { get; set; }

        public SearchScope SearchScope { get; set; }

        public SearchResultCollection FindAll()
        {
            var entries = LdifDirectory.Read();
            string root = this.SearchRoot.DistinguishedName;
            if (!entries.Any(entry => LdifDirectory.SameName(entry.DistinguishedName, root)))
            {
                throw new DirectoryServicesCOMException("There is no such object on the server: " + root, cNoSuchObject);
            }

            var wanted = this.PropertiesToLoad.Cast<string>().ToList();
            return new SearchResultCollection(entries
                .Where(entry => this.IsInScope(entry.DistinguishedName, root) && LdapFilter.Matches(this.Filter, entry))
                .Select(entry => new SearchResult(entry.Attributes.Where(attribute => wanted.Count == 0 || wanted.Contains(attribute.Key, StringComparer.OrdinalIgnoreCase)))));
        }

        public SearchResult FindOne()
        {
            return this.FindAll().Results.FirstOrDefault();
        }

        public void Dispose()
        {
        }

        private bool IsInScope(string pDistinguishedName, string pRoot)
        {
            switch (this.SearchScope)
            {
                case SearchScope.Base:
                    return LdifDirectory.SameName(pDistinguishedName, pRoot);
                case SearchScope.OneLevel:
                    return LdifDirectory.SameName(LdifDirectory.Parent(pDistinguishedName), pRoot);
                default:
                    return LdifDirectory.IsBelow(pDistinguishedName, pRoot);
            }
        }
    }

    /// <summary>
    /// Results of a search in directory order; they hold nothing to release
    /// </summary>
    public class SearchResultCollection : IEnumerable, IDisposable
    {
        internal SearchResultCollection(IEnumerable<SearchResult> pResults)
        {
            this.Results = pResults.ToList();
        }

        internal List<SearchResult> Results { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return this.Results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One entry found by a search
    /// </summary>
    public class SearchResult
    {
        internal SearchResult(IEnumerable<KeyValuePair<string, List<object>>> pAttributes)
        {
            this.Properties = new ResultPropertyCollection(pAttributes);
        }

        public ResultPropertyCollection Properties { get; private set; }
    }

    /// <summary>
    /// Attributes of a result; names match without regard to case
    /// </summary>
    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, List<object>> m_Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        internal ResultPropertyCollection(IEnumerable<KeyValuePair<string, List<object>>> pAttributes)
        {
            foreach (var attribute in pAttributes)
            {
                this.m_Attributes[attribute.Key] = attribute.Value;
            }
        }

        /// <summary>
        /// Values of an attribute; none when the result lacks it
        /// </summary>
        public ResultPropertyValueCollection this[string pName]
        {
            get
            {
                List<object> values;
                return new ResultPropertyValueCollection(this.m_Attributes.TryGetValue(pName, out values) ? values : new List<object>());
            }
        }

        public bool Contains(string pName)
        {
            return this.m_Attributes.ContainsKey(pName);
        }
    }

    /// <summary>
    /// Values of one attribute: strings, DateTime for dates, byte[] for binary values
    /// </summary>
    public class ResultPropertyValueCollection
    {
        private readonly List<object> m_Values;

        internal ResultPropertyValueCollection(List<object> pValues)
        {
            this.m_Values = pValues;
        }

        public int Count
        {
            get { return this.m_Values.Count; }
        }

        public object this[int pIndex]
        {
            get { return this.m_Values[pIndex]; }
        }
    }

    /// <summary>
    /// A directory error with the server's extended error code
    /// </summary>
    public class DirectoryServicesCOMException : COMException
    {
        internal DirectoryServicesCOMException(string pMessage, int pExtendedError)
            : base(pMessage, unchecked((int)0x80072030))
        {
            this.ExtendedError = pExtendedError;
        }

        public int ExtendedError { get; private set; }
    }
}
