/*
 * Tests the flat enumerator that lists each mailbox, then each archive, then each public folder of
 * a temporary store. Organisation builds three mailboxes, archives for two of them and, when
 * asked, three public folders, one of them read-only. Open passes the wanted addresses in an order
 * different from the order the walks expect. Walk records each entry's name with a read-only
 * marker.
 */
namespace ExchangeEnumerator.Tests
{
    using System.Collections.Generic;
    using System.IO;

    using Cysaren.Enumerators;
    using Xunit;

    /// <summary>
    /// Flat walk of mailboxes, archives and public folders
    /// </summary>
    public class ExchangeEnumeratorTests
    {
        private static MailStore Organisation(bool pPublicFolders)
        {
            var store = new MailStore();
            foreach (var address in new[] { "a@contoso.com", "b@contoso.com", "c@contoso.com" })
            {
                store.Add(address + "/Inbox");
            }

            store.Add("Archives/a@contoso.com/2019");
            store.Add("Archives/b@contoso.com/2019");
            if (pPublicFolders)
            {
                store.Add("Public Folders/pf1/note.txt", "x");
                store.Add("Public Folders/pf2");
                // The read-only attribute on the folder is what the walk reports as read-only.
                File.SetAttributes(store.Add("Public Folders/pf3"), FileAttributes.Directory | FileAttributes.ReadOnly);
            }

            return store;
        }

        private static ExchangeEnumerator Open(MailStore pStore)
        {
            return new ExchangeEnumerator("a@contoso.com", "secret", pStore.Url, true, new List<string> { "c@contoso.com", "a@contoso.com", "b@contoso.com" });
        }

        private static List<string> Walk(ExchangeEnumerator pEnumerator)
        {
            var entries = new List<string>();
            while (pEnumerator.Next())
            {
                entries.Add(pEnumerator.GetObjectName() + (pEnumerator.IsReadOnly() ? " ro" : string.Empty));
            }

            return entries;
        }

        [Fact]
        public void WalksMailboxesThenArchivesThenEveryPublicFolderAndAgainAfterReset()
        {
            using (var store = Organisation(true))
            {
                var enumerator = Open(store);
                var expected = new[] { "a@contoso.com", "b@contoso.com", "c@contoso.com", "a@contoso.com (Archive)", "b@contoso.com (Archive)", "pf1", "pf2", "pf3 ro" };

                Assert.Equal(expected, Walk(enumerator));
                // Reset must restart all three phases, so a second walk gives the same list.
                enumerator.Reset();
                Assert.Equal(expected, Walk(enumerator));
            }
        }

        [Fact]
        public void PublicFolderChildListsItsItemsOwnedByTheServer()
        {
            using (var store = Organisation(true))
            {
                var enumerator = Open(store);
                // Advances to the first public folder; the assertion inside fails the test if the
                // walk ends first.
                do
                {
                    Assert.True(enumerator.Next());
                }
                while (enumerator.GetObjectName() != "pf1");

                var child = enumerator.GetChildHierarchicalEnumerator();

                // Public folder items are named by item class with their store path, and their
                // owner is the server URL rather than an account.
                Assert.Equal(new[] { "IPM.StickyNote (Public Folders/pf1/note.txt)" }, MailStore.Names(child));
                Assert.Equal("Exchange:" + store.Url + "\\pf1", child.GetEnumeratedPath());
                Assert.Equal(store.Url, child.GetOwner());
            }
        }

        [Fact]
        public void OwnerOfAMailboxAndOfAnArchiveIsItsAccount()
        {
            // The directory is needed because owners are looked up by mailbox address.
            TestDirectory.Use();
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com");
                store.Add("bob@contoso.com");
                store.Add("Archives/bob@contoso.com");
                var enumerator = new ExchangeEnumerator("alice@contoso.com", "secret", store.Url, true, new List<string> { "bob@contoso.com", "alice@contoso.com" });

                var owners = new List<string>();
                while (enumerator.Next())
                {
                    owners.Add(enumerator.GetObjectName() + ":" + enumerator.GetOwner());
                }

                // An archive takes the owner of the mailbox it belongs to.
                Assert.Equal(new[] { "alice@contoso.com:alice", "bob@contoso.com:bob", "bob@contoso.com (Archive):bob" }, owners);
            }
        }

        [Fact]
        public void MailboxOutOfReachGivesNoChildAndDropsTheImpersonation()
        {
            TestDirectory.Use();
            using (var store = new MailStore())
            {
                foreach (var address in new[] { "alice@contoso.com", "sales(eu)@contoso.com", "bob@contoso.com", "nina@northwind.com" })
                {
                    store.Add(address);
                }

                // The service is shared with the enumerator, so changes made to it after
                // construction apply to the child lookup.
                var service = store.Service();
                var enumerator = new ExchangeEnumerator(service);
                Assert.True(enumerator.Next());
                // Pointing the shared service at an unreachable URL after the first entry makes
                // the child lookup fail.
                service.Url = "https://mail.contoso.com/EWS/Exchange.asmx";

                // The failure yields null instead of an exception, and the impersonation set on
                // the shared service for the lookup is cleared again.
                Assert.Null(enumerator.GetChildHierarchicalEnumerator());
                Assert.Null(service.ExchangeImpersonation);
            }
        }

        [Fact]
        public void SizeWithoutPublicFoldersCountsTheMailboxes()
        {
            using (var store = Organisation(false))
            {
                var enumerator = Open(store);
                // One Next puts the enumerator on an entry; the size then counts three mailbox
                // folders, no files and nothing allocated.
                enumerator.Next();
                var size = new SizeData();

                enumerator.CalculateObjectSize(size, 4096);

                Assert.Equal(new[] { 0, 3, 0, 1 }, new[] { size.Files, size.Folders, size.CdromClusters, size.HardLinks });
                Assert.Equal(0, size.Allocated);
            }
        }
    }
}
