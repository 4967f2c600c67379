/*
 * Walks an Exchange enumeration from the command line. It gets an enumerator from the factory
 * through IEnumeratorFactory. Walk then recurses depth-first, printing one tab-separated line per
 * entry and adding every entry's sizes into one shared SizeTotals. Main prints the totals once the
 * whole tree has been walked.
 */
namespace Host
{
    using System;

    using Cysaren.Enumerators;
    using ExchangeEnumeratorProgram;

    /// <summary>
    /// Does the host's part: creates the factory as the host would through COM, asks it for an
    /// enumerator and walks the tree depth-first, summing the sizes.
    /// Usage: Host IDENTIFIER [--url] [--user NAME --password PASSWORD] [--ad] [--sid] [--legacy]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Cluster size the sizes are accounted in
        /// </summary>
        private const int cClusterSize = 4096;

        public static void Main(string[] pArgs)
        {
            var flags = HierarchicalEnumeratorFlags.heoNone;
            string user = null;
            string password = null;
            bool isUrl = false;
            // The first argument is the server identifier, so options start at index 1. Unknown
            // options are skipped, and --user and --password take the following argument as their
            // value.
            for (int i = 1; i < pArgs.Length; i++)
            {
                switch (pArgs[i])
                {
                    case "--url": isUrl = true; break;
                    case "--user": user = pArgs[++i]; break;
                    case "--password": password = pArgs[++i]; break;
                    case "--ad": flags |= HierarchicalEnumeratorFlags.heoIncludeADStructure; break;
                    case "--sid": flags |= HierarchicalEnumeratorFlags.heoSidForOwner; break;
                    case "--legacy": flags |= HierarchicalEnumeratorFlags.heoLegacy; break;
                }
            }

            IEnumeratorFactory factory = new EnumeratorFactory();
            // The credential path depends only on --user; a --password given without --user is not
            // used.
            var enumerator = user == null
                ? factory.createEnumerator(pArgs[0], flags, isUrl)
                : factory.createEnumeratorWithCredentials(user, password, pArgs[0], flags, isUrl);

            // A single accumulator is passed through the whole recursion, so the printed totals
            // cover every level of the tree.
            var totals = new SizeTotals();
            Walk(enumerator, totals);
            Console.WriteLine("Total: size {0}, allocated {1}, files {2}, folders {3}", totals.GetSize(), totals.GetAllocated(), totals.GetFiles(), totals.GetFolders());
        }

        private static void Walk(IHierarchicalEnumerator pEnumerator, ISizeData pTotals)
        {
            while (pEnumerator.Next())
            {
                // Element types are optional; an enumerator without IHasElementType leaves that
                // column empty.
                var typed = pEnumerator as IHasElementType;
                Console.WriteLine("{0}\t{1}\t{2}\t{3}", pEnumerator.GetFullPath(), typed == null ? string.Empty : typed.GetElementType().ToString(), pEnumerator.GetSize(), pEnumerator.GetOwner());
                // The entry reports its values through the Set methods of the shared totals, which
                // add rather than overwrite, so each entry's share piles up.
                pEnumerator.CalculateObjectSize(pTotals, cClusterSize);
                // Children are requested only for folders, and a folder that yields no child
                // enumerator is simply not descended into.
                var child = pEnumerator.IsFolder() ? pEnumerator.GetChildHierarchicalEnumerator() : null;
                if (child != null)
                {
                    // Recursion depth equals the tree depth, and a folder's children are printed
                    // right after the folder's own line.
                    Walk(child, pTotals);
                }
            }
        }

        /// <summary>
        /// The host's accumulator: every value an enumerator sets is added to the totals
        /// </summary>
        private class SizeTotals : ISizeData
        {
            private long m_Size, m_Allocated, m_Wasted;
            private int m_Files, m_Folders, m_HardLinks, m_CdromClusters;
            private CompressionState m_Compression;

            /// <summary>
            /// Every setter accumulates; for example, SetSize(100) followed by SetSize(50) leaves
            /// GetSize at 150.
            /// </summary>
            public void SetSize(long pValue) { this.m_Size += pValue; }
            public long GetSize() { return this.m_Size; }
            public void SetAllocated(long pValue) { this.m_Allocated += pValue; }
            public long GetAllocated() { return this.m_Allocated; }
            public void SetFiles(int pValue) { this.m_Files += pValue; }
            public int GetFiles() { return this.m_Files; }
            public int GetFolders() { return this.m_Folders; }
            public void SetFolders(int pValue) { this.m_Folders += pValue; }
            public CompressionState GetCompression() { return this.m_Compression; }
            public int GetNumberOfHardLinks() { return this.m_HardLinks; }
            public long GetWasted() { return this.m_Wasted; }
            /// <summary>
            /// Compression states are combined with a bitwise OR, so the total holds every state
            /// any entry reported.
            /// </summary>
            public void SetCompression(CompressionState pValue) { this.m_Compression |= pValue; }
            public void SetNumberOfHardLinks(int pValue) { this.m_HardLinks += pValue; }
            public void SetWasted(long pValue) { this.m_Wasted += pValue; }
            public void Reset() { this.ResetToValue(0); }
            /// <summary>
            /// The compression state is not touched here and keeps whatever was combined into it.
            /// </summary>
            public void ResetToValue(int pResetValue) { this.m_Size = this.m_Allocated = this.m_Wasted = pResetValue; this.m_Files = this.m_Folders = this.m_HardLinks = this.m_CdromClusters = pResetValue; }
            public void SetCdromClusters(int pValue) { this.m_CdromClusters += pValue; }
        }
    }
}
