// Stand-in for the framework's System.DirectoryServices.ActiveDirectory (domains, forests and
// trusts), answering from the LDIF directory in Directory.cs. A domain is an entry of object
// class domainDNS; a forest is named after its root domain; a trust is an entry of object class
// trustedDomain. Mono's own assembly throws NotImplementedException here.
namespace System.DirectoryServices.ActiveDirectory
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public enum DirectoryContextType
    {
        Domain = 0,
        Forest = 1
    }

    /// <summary>
    /// Names the domain or forest to open; credentials are accepted as given
    /// </summary>
    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType pContextType, string pName)
        {
            this.Name = pName;
        }

        public DirectoryContext(DirectoryContextType pContextType, string pName, string pUsername, string pPassword)
            : this(pContextType, pName)
        {
        }

        internal string Name { get; private set; }
    }

    public class Domain
    {
        internal Domain(string pName)
        {
            this.Name = pName;
        }

        public string Name { get; private set; }

        public Forest Forest
        {
            get { return Forest.Of(this.Name); }
        }

        /// <summary>
        /// The first domain of the directory; none when no directory is set, as on a computer
        /// that has joined no domain
        /// </summary>
        public static Domain GetComputerDomain()
        {
            var names = Names(LdifDirectory.Read());
            if (names.Count == 0)
            {
                throw new ActiveDirectoryObjectNotFoundException("The computer has joined no domain.");
            }

            return new Domain(names[0]);
        }

        public static Domain GetDomain(DirectoryContext pContext)
        {
            return new Domain(Names(LdifDirectory.Read()).FirstOrDefault(name => name.Equals(pContext.Name, StringComparison.OrdinalIgnoreCase)) ?? throw new ActiveDirectoryObjectNotFoundException("The domain " + pContext.Name + " does not exist."));
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Dotted names of the directory's domains: its entries of object class domainDNS, in file order
        /// </summary>
        internal static List<string> Names(List<LdifEntry> pEntries)
        {
            return pEntries.Where(entry => LdifDirectory.IsOfClass(entry, "domainDNS")).Select(domain => LdifDirectory.DomainName(domain.DistinguishedName)).ToList();
        }
    }

    public class Forest
    {
        private Forest(string pName)
        {
            this.Name = pName;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The root domain and the domains below it
        /// </summary>
        public ReadOnlyCollection<Domain> Domains
        {
            get { return Domain.Names(LdifDirectory.Read()).Where(this.Holds).Select(name => new Domain(name)).ToList().AsReadOnly(); }
        }

        public static Forest GetForest(DirectoryContext pContext)
        {
            return Of(pContext.Name);
        }

        /// <summary>
        /// One trust per entry of object class trustedDomain in the forest's domains
        /// </summary>
        public TrustRelationshipInformationCollection GetAllTrustRelationships()
        {
            var entries = LdifDirectory.Read();
            var roots = Domain.Names(entries).Where(this.Holds).Select(LdifDirectory.DomainRoot).ToList();
            return new TrustRelationshipInformationCollection(entries
                .Where(entry => LdifDirectory.IsOfClass(entry, "trustedDomain") && roots.Any(root => LdifDirectory.IsBelow(entry.DistinguishedName, root)))
                .Select(entry => new TrustRelationshipInformation(entry.Texts("trustPartner").First())).ToList());
        }

        /// <summary>
        /// Forest of a domain: named after the shortest domain name that the name ends with
        /// </summary>
        internal static Forest Of(string pDomainName)
        {
            var names = Domain.Names(LdifDirectory.Read());
            if (!names.Contains(pDomainName, StringComparer.OrdinalIgnoreCase))
            {
                throw new ActiveDirectoryObjectNotFoundException("The forest " + pDomainName + " does not exist.");
            }

            return new Forest(names.Where(name => IsWithin(pDomainName, name)).OrderBy(name => name.Length).First());
        }

        private static bool IsWithin(string pDomainName, string pRootName)
        {
            return pDomainName.Equals(pRootName, StringComparison.OrdinalIgnoreCase) || pDomainName.EndsWith("." + pRootName, StringComparison.OrdinalIgnoreCase);
        }

        private bool Holds(string pDomainName)
        {
            return IsWithin(pDomainName, this.Name);
        }
    }

    public class TrustRelationshipInformation
    {
        internal TrustRelationshipInformation(string pTargetName)
        {
            this.TargetName = pTargetName;
        }

        public string TargetName { get; private set; }
    }

    public class TrustRelationshipInformationCollection : ReadOnlyCollection<TrustRelationshipInformation>
    {
        internal TrustRelationshipInformationCollection(IList<TrustRelationshipInformation> pTrusts)
            : base(pTrusts)
        {
        }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string pMessage)
            : base(pMessage)
        {
        }
    }

    public class ActiveDirectoryOperationException : Exception
    {
    }
}
