/*
 * Tests the first-version mailbox enumerator, built from the message folder root of one mailbox
 * with a fixed owner string. It lists subfolders first, then items fetched a fixed number at a
 * time, naming each item by item class and store path. The tests cover paging past one page of
 * items and past an emptied page of subfolders, child enumerators of folders, size rounding to
 * clusters, and the .NET enumerator wrapper with Reset.
 */
namespace ExchangeEnumerator.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Cysaren.Enumerators;
    using Independentsoft.Exchange;
    using Xunit;

    using Constants = Cysaren.Enumerators.Exchange.Constants;

    /// <summary>
    /// Folder and item walk of the first version
    /// </summary>
    public class MailBoxEnumeratorTests
    {
        private static MailBoxEnumerator Open(MailStore pStore)
        {
            var service = pStore.Service();
            // The start folder is fetched up front and handed to the enumerator, which walks
            // beneath it.
            var folder = service.GetFolder(new StandardFolderId(StandardFolder.MsgFolderRoot, new Mailbox("alice@contoso.com")));
            return new MailBoxEnumerator(folder, service, "Exchange:mail\\alice@contoso.com", "alice", "alice@contoso.com");
        }

        [Fact]
        public void WalksSubfoldersThenItemsPageByPage()
        {
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com/Sent");
                store.Add("alice@contoso.com/Inbox/old.eml", MailStore.Mail);
                // The loop runs cNumberOfElementsToQuery + 1 times, so the items need a second
                // page.
                for (int i = 0; i <= Constants.cNumberOfElementsToQuery; i++)
                {
                    store.Add("alice@contoso.com/m" + i.ToString("D3") + ".eml", MailStore.Mail);
                }

                // Adding m000 again overwrites it and marks the file read-only, which the walk
                // reports as ro.
                File.SetAttributes(store.Add("alice@contoso.com/m000.eml", MailStore.Mail), FileAttributes.ReadOnly);
                var enumerator = Open(store);

                var entries = new List<string>();
                while (enumerator.Next())
                {
                    entries.Add(enumerator.GetObjectName() + (enumerator.IsFolder() ? "/" : string.Empty) + (enumerator.IsReadOnly() ? " ro" : string.Empty));
                }

                // Two folders plus cNumberOfElementsToQuery + 1 items give 3 +
                // cNumberOfElementsToQuery entries.
                Assert.Equal(3 + Constants.cNumberOfElementsToQuery, entries.Count);
                Assert.Equal(new[] { "Inbox/", "Sent/", "IPM.Note (alice@contoso.com/m000.eml) ro", "IPM.Note (alice@contoso.com/m001.eml)" }, entries.Take(4));
                Assert.Equal("IPM.Note (alice@contoso.com/m" + Constants.cNumberOfElementsToQuery.ToString("D3") + ".eml)", entries.Last());
            }
        }

        [Fact]
        public void ItemsFollowWhenTheNextPageOfSubfoldersComesBackEmpty()
        {
            using (var store = new MailStore())
            {
                for (int i = 0; i <= Constants.cNumberOfElementsToQuery; i++)
                {
                    store.Add("alice@contoso.com/f" + i.ToString("D3"));
                }

                store.Add("alice@contoso.com/a.eml", MailStore.Mail);
                var enumerator = Open(store);
                // The folders are deleted after construction, so the first page of subfolders is
                // already held while the next page comes back empty.
                foreach (var folder in Directory.GetDirectories(Path.Combine(store.Root, "alice@contoso.com")))
                {
                    Directory.Delete(folder);
                }

                var names = MailStore.Names(enumerator);

                // The first page held cNumberOfElementsToQuery folders, the emptied page is
                // skipped and the one item follows, giving cNumberOfElementsToQuery + 1 names.
                Assert.Equal(Constants.cNumberOfElementsToQuery + 1, names.Count);
                Assert.Equal("IPM.Note (alice@contoso.com/a.eml)", names.Last());
            }
        }

        [Fact]
        public void ChildOfAFolderListsItsItemsUnderTheFolderPath()
        {
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com/Inbox/old.eml", MailStore.Mail);
                var enumerator = Open(store);
                enumerator.Next();

                var child = enumerator.GetChildHierarchicalEnumerator();

                Assert.True(child.Next());
                // The child's path is the folder's path joined with the item name, and it keeps
                // the parent's owner.
                Assert.Equal("Exchange:mail\\alice@contoso.com\\Inbox\\IPM.Note (alice@contoso.com/Inbox/old.eml)", child.GetFullPath());
                Assert.Equal("alice", child.GetOwner());
                Assert.False(child.Next());
            }
        }

        [Fact]
        public void SizeIsRoundedUpToClusters()
        {
            using (var store = new MailStore())
            {
                // 5000 bytes in 4096-byte clusters need two clusters, so 8192 are allocated and
                // 8192 - 5000 = 3192 are wasted.
                store.Add("alice@contoso.com/big.pdf", new string('x', 5000));
                var enumerator = Open(store);
                enumerator.Next();
                var size = new SizeData();

                enumerator.CalculateObjectSize(size, 4096);

                Assert.Equal(new long[] { 5000, 8192, 3192 }, new[] { size.Size, size.Allocated, size.Wasted });
                Assert.Equal(new[] { 1, 0, 3, 1 }, new[] { size.Files, size.Folders, size.CdromClusters, size.HardLinks });
                Assert.Equal(CompressionState.ComprNo, size.Compression);
            }
        }

        [Fact]
        public void DotNetEnumeratorWalksAndStartsAgainAfterReset()
        {
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com/Inbox");
                store.Add("alice@contoso.com/a.eml", MailStore.Mail);
                var enumerator = Open(store).GetEnumerator();

                var names = new List<string>();
                while (enumerator.MoveNext())
                {
                    // Current is cast back to the hierarchical interface; its display name is the
                    // entry's store path.
                    names.Add(((IHierarchicalEnumerator)enumerator.Current).GetDisplayName());
                }

                // Reset puts the wrapper back before the first entry, so MoveNext yields the
                // folder again and GetCurrent matches Current.
                enumerator.Reset();

                Assert.Equal(new[] { "alice@contoso.com/Inbox", "alice@contoso.com/a.eml" }, names);
                Assert.True(enumerator.MoveNext());
                Assert.Equal("alice@contoso.com/Inbox", ((IHierarchicalEnumerator)enumerator.GetCurrent()).GetDisplayName());
            }
        }
    }
}
