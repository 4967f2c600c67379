// Stand-in for the Active Directory server: the directory is an LDIF file on this machine, named
// by the environment variable DIRECTORY_LDIF and read anew for every request (format in
// stubs/README.md). Sign-in is not rebuilt: credentials are accepted as given.
namespace System.DirectoryServices
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// One entry of the directory with its attributes; names match without regard to case
    /// </summary>
    internal sealed class LdifEntry
    {
        public LdifEntry(string pDistinguishedName)
        {
            this.DistinguishedName = pDistinguishedName;
            this.Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            this.Add("distinguishedName", pDistinguishedName);
            string firstPart = LdifDirectory.Parts(pDistinguishedName)[0];
            this.Add("name", firstPart.Substring(firstPart.IndexOf('=') + 1));
        }

        public string DistinguishedName { get; private set; }

        public Dictionary<string, List<object>> Attributes { get; private set; }

        public void Add(string pName, object pValue)
        {
            List<object> values;
            if (!this.Attributes.TryGetValue(pName, out values))
            {
                values = this.Attributes[pName] = new List<object>();
            }

            values.Add(pValue);
        }

        /// <summary>
        /// Text values of an attribute, none when the entry lacks it
        /// </summary>
        public IEnumerable<string> Texts(string pName)
        {
            List<object> values;
            return this.Attributes.TryGetValue(pName, out values) ? values.OfType<string>() : Enumerable.Empty<string>();
        }
    }

    /// <summary>
    /// The directory file and the rules for names within it
    /// </summary>
    internal static class LdifDirectory
    {
        /// <summary>
        /// Attributes in generalized time, returned as DateTime
        /// </summary>
        private static readonly string[] cDateAttributes = { "whenCreated", "whenChanged" };

        /// <summary>
        /// Reads all entries in file order; without the setting the directory is empty
        /// </summary>
        public static List<LdifEntry> Read()
        {
            var entries = new List<LdifEntry>();
            string path = Environment.GetEnvironmentVariable("DIRECTORY_LDIF");
            if (string.IsNullOrEmpty(path))
            {
                return entries;
            }

            LdifEntry entry = null;
            string pending = null;
            foreach (string line in File.ReadLines(path).Concat(new[] { string.Empty }))
            {
                if (line.StartsWith(" "))
                {
                    pending += line.Substring(1);
                    continue;
                }

                if (pending != null)
                {
                    entry = AddLine(entries, entry, pending);
                    pending = null;
                }

                if (line.Trim().Length == 0)
                {
                    entry = null;
                }
                else if (!line.StartsWith("#"))
                {
                    pending = line;
                }
            }

            return entries;
        }

        /// <summary>
        /// Adds one "attribute: value" or "attribute:: base64" line; "dn:" starts an entry
        /// </summary>
        private static LdifEntry AddLine(List<LdifEntry> pEntries, LdifEntry pEntry, string pLine)
        {
            int colon = pLine.IndexOf(':');
            if (colon <= 0)
            {
                throw new InvalidDataException("Not an LDIF line: " + pLine);
            }

            string name = pLine.Substring(0, colon);
            bool isBase64 = pLine.Length > colon + 1 && pLine[colon + 1] == ':';
            string text = pLine.Substring(colon + (isBase64 ? 2 : 1)).Trim();
            if (pEntry == null)
            {
                // Lines before the dn, such as "version: 1", belong to no entry.
                if (name.Equals("dn", StringComparison.OrdinalIgnoreCase))
                {
                    pEntry = new LdifEntry(text);
                    pEntries.Add(pEntry);
                }

                return pEntry;
            }

            if (isBase64)
            {
                pEntry.Add(name, Convert.FromBase64String(text));
            }
            else if (cDateAttributes.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                pEntry.Add(name, DateTime.ParseExact(text, new[] { "yyyyMMddHHmmss.0'Z'", "yyyyMMddHHmmss'Z'" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
            }
            else
            {
                pEntry.Add(name, text);
            }

            return pEntry;
        }

        /// <summary>
        /// Parts of a distinguished name, split at commas that no backslash escapes
        /// </summary>
        public static List<string> Parts(string pDistinguishedName)
        {
            return Regex.Split(pDistinguishedName, @"(?<!\\),").Select(part => part.Trim()).ToList();
        }

        /// <summary>
        /// Whether two distinguished names name the same entry
        /// </summary>
        public static bool SameName(string pFirst, string pSecond)
        {
            return string.Join(",", Parts(pFirst)).Equals(string.Join(",", Parts(pSecond)), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Distinguished name of the parent, empty for a top entry
        /// </summary>
        public static string Parent(string pDistinguishedName)
        {
            return string.Join(",", Parts(pDistinguishedName).Skip(1));
        }

        /// <summary>
        /// Whether an entry lies at or below the given root
        /// </summary>
        public static bool IsBelow(string pDistinguishedName, string pRoot)
        {
            var parts = Parts(pDistinguishedName);
            int depth = Parts(pRoot).Count;
            return parts.Count >= depth && SameName(string.Join(",", parts.Skip(parts.Count - depth)), pRoot);
        }

        /// <summary>
        /// Dotted name of a domain from its distinguished name: "DC=contoso,DC=com" is "contoso.com"
        /// </summary>
        public static string DomainName(string pDistinguishedName)
        {
            return string.Join(".", Parts(pDistinguishedName).Where(part => part.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(part => part.Substring(3)));
        }

        /// <summary>
        /// Distinguished name of a domain's root from its dotted name
        /// </summary>
        public static string DomainRoot(string pDomainName)
        {
            return "DC=" + pDomainName.Replace(".", ",DC=");
        }

        public static bool IsOfClass(LdifEntry pEntry, string pObjectClass)
        {
            return pEntry.Texts("objectClass").Contains(pObjectClass, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Search filters as RFC 4515 writes them: and, or, not, equality, presence and substrings
    /// </summary>
    internal static class LdapFilter
    {
        public static bool Matches(string pFilter, LdifEntry pEntry)
        {
            int position = 0;
            return Match(pFilter, ref position, pEntry);
        }

        /// <summary>
        /// Matches the parenthesised filter that starts at the position and moves past it
        /// </summary>
        private static bool Match(string pFilter, ref int pPosition, LdifEntry pEntry)
        {
            if (pFilter[pPosition] != '(')
            {
                throw new ArgumentException("Bad search filter: " + pFilter);
            }

            char operation = pFilter[++pPosition];
            if (operation == '&' || operation == '|' || operation == '!')
            {
                pPosition++;
                var results = new List<bool>();
                while (pFilter[pPosition] == '(')
                {
                    results.Add(Match(pFilter, ref pPosition, pEntry));
                }

                pPosition++;
                return operation == '&' ? results.All(result => result) : operation == '|' ? results.Any(result => result) : !results.Single();
            }

            int end = pFilter.IndexOf(')', pPosition);
            string item = pFilter.Substring(pPosition, end - pPosition);
            pPosition = end + 1;
            int equals = item.IndexOf('=');
            string attribute = item.Substring(0, equals);
            string value = item.Substring(equals + 1);
            if (value == "*")
            {
                return pEntry.Attributes.ContainsKey(attribute);
            }

            // Escaped stars are literal, so the value is split before \XX is undone.
            var pieces = value.Split('*').Select(piece => Regex.Replace(piece, @"\\([0-9a-fA-F]{2})", hex => ((char)Convert.ToByte(hex.Groups[1].Value, 16)).ToString())).ToList();
            return pEntry.Texts(attribute).Any(text => IsLike(text, pieces));
        }

        /// <summary>
        /// Whether a text starts with the first piece, ends with the last and holds the others in order
        /// </summary>
        private static bool IsLike(string pText, List<string> pPieces)
        {
            var comparison = StringComparison.OrdinalIgnoreCase;
            if (pPieces.Count == 1)
            {
                return pText.Equals(pPieces[0], comparison);
            }

            if (!pText.StartsWith(pPieces[0], comparison))
            {
                return false;
            }

            int position = pPieces[0].Length;
            foreach (string piece in pPieces.Skip(1).Take(pPieces.Count - 2))
            {
                int found = pText.IndexOf(piece, position, comparison);
                if (found < 0)
                {
                    return false;
                }

                position = found + piece.Length;
            }

            string last = pPieces[pPieces.Count - 1];
            return pText.Length - position >= last.Length && pText.EndsWith(last, comparison);
        }
    }
}
