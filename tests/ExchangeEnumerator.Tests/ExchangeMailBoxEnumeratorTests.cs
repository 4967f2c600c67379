/*
 * Tests the mailbox enumerator that walks folders and items from a chosen well-known start folder.
 * Open builds it from the store's service, a base path for the address and an owner record with
 * account name and SID. AliceStore fills a mailbox with one subfolder mail and root items of
 * several file kinds. The tests check element types derived per item, paging past one page of
 * items or folders, the owner taken from the account name or the SID by flag, and empty walks when
 * the mailbox or archive is absent.
 */
namespace ExchangeEnumerator.Tests
{
    using System.Collections.Generic;
    using System.IO;

    using Cysaren.Enumerators.Exchange;
    using ExchangeEnumeratorProgram;
    using Independentsoft.Exchange;
    using Xunit;

    /// <summary>
    /// Folder and item walk of the current version
    /// </summary>
    public class ExchangeMailBoxEnumeratorTests
    {
        /// <summary>
        /// Owner record shared by most tests; its SID is reported only when the SID flag is set.
        /// </summary>
        private static readonly ObjectClass Alice = new ObjectClass { Mail = "alice@contoso.com", SamAccountName = "alice", Sid = "S-1-5-21-7-1104" };

        private static MailBoxEnumerator Open(MailStore pStore, HierarchicalEnumeratorFlags pFlags, StandardFolder pFolder, string pAddress = "alice@contoso.com", ObjectClass pOwner = null)
        {
            // Each entry's full path appends its display name to this base path.
            return new MailBoxEnumerator(null, pStore.Service(), pFlags, "Exchange:mail\\" + pAddress, pOwner ?? Alice, pAddress, pFolder);
        }

        private static MailStore AliceStore()
        {
            var store = new MailStore();
            store.Add("alice@contoso.com/Inbox/old.eml", MailStore.Mail);
            // The file extensions decide the element type each item reports: contact, appointment,
            // plain file, document and task.
            foreach (var name in new[] { "card.vcf", "meeting.ics", "notes.txt", "scan.pdf", "todo.task" })
            {
                store.Add("alice@contoso.com/" + name, "x");
            }

            store.Add("alice@contoso.com/report.eml", MailStore.MailWithAttachment);
            return store;
        }

        [Fact]
        public void MailboxRootWalkReportsTypesAttachmentsAuthorAndOwner()
        {
            using (var store = AliceStore())
            {
                var enumerator = Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.MailboxRoot);

                var entries = new List<string>();
                while (enumerator.Next())
                {
                    // The third field comes from GetAlternateDataStreams; only the mail with an
                    // attachment reports a non-zero value.
                    entries.Add(enumerator.GetObjectName() + ":" + ((IHasElementType)enumerator).GetElementType() + ":" + enumerator.GetAlternateDataStreams());
                    if (enumerator.GetObjectName() == "report")
                    {
                        Assert.Equal("Alice Smith", enumerator.GetAutor());
                        Assert.Equal("Exchange:mail\\alice@contoso.com\\report", enumerator.GetFullPath());
                        // The last change date is the file's write time in UTC as file time.
                        Assert.Equal(File.GetLastWriteTimeUtc(store.Root + "/alice@contoso.com/report.eml").ToFileTimeUtc(), enumerator.LastChangeDate());
                    }

                    if (enumerator.GetObjectName() == "notes")
                    {
                        var size = new SizeData();
                        // A 1-byte item in 4096-byte clusters takes one cluster, so 4096 - 1 =
                        // 4095 bytes are wasted; an item without an author gives an empty string.
                        enumerator.CalculateObjectSize(size, 4096);
                        Assert.Equal(new long[] { 1, 4096, 4095 }, new[] { size.Size, size.Allocated, size.Wasted });
                        Assert.Equal(string.Empty, enumerator.GetAutor());
                    }
                }

                // Names drop their file extension, and the subfolder reports Folder as its type.
                Assert.Equal(
                    new[] { "Inbox:Folder:0", "card:Contact:0", "meeting:Appointment:0", "notes:File:0", "report:Mail:10", "scan:Document:0", "todo:Task:0" },
                    entries);
                // Without the SID flag the owner is the account name, and it stays available after
                // the walk ends.
                Assert.Equal("alice", enumerator.GetOwner());
            }
        }

        [Fact]
        public void LegacyNamesAndSidOwnerAndChildFolder()
        {
            using (var store = AliceStore())
            {
                // With the legacy flag, child items are named by item class alone instead of by
                // item class and store path.
                var enumerator = Open(store, HierarchicalEnumeratorFlags.heoLegacy | HierarchicalEnumeratorFlags.heoSidForOwner, StandardFolder.MailboxRoot);
                Assert.True(enumerator.Next());
                var child = enumerator.GetChildHierarchicalEnumerator();

                Assert.Equal(new[] { "IPM.Note" }, MailStore.Names(child));
                Assert.Equal("Exchange:mail\\alice@contoso.com\\Inbox", child.GetEnumeratedPath());
                Assert.Equal("S-1-5-21-7-1104", child.GetOwner());
                // With the SID flag but an owner record that has no SID, the owner is reported as
                // not available.
                Assert.Equal(Cysaren.Enumerators.Constants.cNotAvailable, Open(store, HierarchicalEnumeratorFlags.heoSidForOwner, StandardFolder.MailboxRoot, pOwner: new ObjectClass { SamAccountName = "alice" }).GetOwner());
            }
        }

        [Fact]
        public void ItemsBeyondOnePageAreAllWalked()
        {
            using (var store = new MailStore())
            {
                // One item more than the current item page size forces a second page; the size is
                // a shared static, so it is read right before use.
                int count = PagingHelper.NumberOfItems + 1;
                for (int i = 0; i < count; i++)
                {
                    store.Add("alice@contoso.com/Inbox/m" + i.ToString("D4") + ".eml", MailStore.Mail);
                }

                var enumerator = Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.MailboxRoot);
                Assert.True(enumerator.Next());

                Assert.Equal(count, MailStore.Names(enumerator.GetChildHierarchicalEnumerator()).Count);
            }
        }

        [Fact]
        public void ItemsFollowWhenTheNextPageOfFoldersComesBackEmpty()
        {
            using (var store = new MailStore())
            {
                // One folder more than the folder page size forces a second page of folders.
                int count = PagingHelper.NumberOfFolders + 1;
                for (int i = 0; i < count; i++)
                {
                    store.Add("alice@contoso.com/f" + i.ToString("D4"));
                }

                store.Add("alice@contoso.com/note.eml", MailStore.Mail);
                var enumerator = Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.MailboxRoot);
                // The folders are deleted after construction, so the page fetched then still holds
                // a full page of folders while the second page comes back empty; the walk must
                // move on to the items instead of ending there.
                foreach (var folder in Directory.GetDirectories(Path.Combine(store.Root, "alice@contoso.com")))
                {
                    Directory.Delete(folder);
                }

                var names = MailStore.Names(enumerator);

                // NumberOfFolders names from the first page plus the one item equals count, and
                // the item comes last.
                Assert.Equal(count, names.Count);
                Assert.Equal("note", names[count - 1]);
            }
        }

        [Fact]
        public void ArchiveRootListsItsFoldersAndMissingMailboxOrArchiveEndsTheWalk()
        {
            using (var store = AliceStore())
            {
                store.Add("Archives/alice@contoso.com/2019");

                // The archive root lists archive folders and Root the top folders; an address with
                // no mailbox or archive gives no entries for any start folder.
                Assert.Equal(new[] { "2019" }, MailStore.Names(Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.ArchiveMsgFolderRoot)));
                Assert.Equal(new[] { "Inbox" }, MailStore.Names(Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.Root)));
                Assert.Empty(MailStore.Names(Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.ArchiveMsgFolderRoot, "bob@contoso.com")));
                Assert.Empty(MailStore.Names(Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.Root, "bob@contoso.com")));
                Assert.Empty(MailStore.Names(Open(store, HierarchicalEnumeratorFlags.heoNone, StandardFolder.MailboxRoot, "bob@contoso.com")));
            }
        }
    }
}
