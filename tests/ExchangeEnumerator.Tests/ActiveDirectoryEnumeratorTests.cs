/*
 * Tests the directory-tree enumerator against the test directory and a temporary mail store. Open
 * points directory lookups at the test file and roots an enumerator at a given distinguished name.
 * Entry advances it once and flattens the current entry into name, type, owner and two timestamps.
 * Time turns a UTC moment into the file-time number those timestamps are compared with. The tests
 * descend by taking a child enumerator from the current entry, then resume each parent to check
 * what it yields next.
 */
namespace ExchangeEnumerator.Tests
{
    using System;
    using System.Collections.Generic;

    using Cysaren.Enumerators.Exchange;
    using ExchangeEnumeratorProgram;
    using Xunit;

    /// <summary>
    /// Walk of the directory tree on the test directory
    /// </summary>
    public class ActiveDirectoryEnumeratorTests
    {
        private static ActiveDirectoryEnumerator Open(MailStore pStore, string pDistinguishedName, HierarchicalEnumeratorFlags pFlags, List<string> pWanted = null)
        {
            // The directory file path must be in the environment before the enumerator is built,
            // because the lookups behind it read that path.
            TestDirectory.Use();
            return new ActiveDirectoryEnumerator(pStore.Service(), new ObjectClass(pDistinguishedName, "contoso"), pFlags, "Exchange:mail", null, null, pWanted);
        }

        private static string Entry(ActiveDirectoryEnumerator pEnumerator)
        {
            Assert.True(pEnumerator.Next());
            // Asserting on Next first makes the test fail, rather than read stale values, when no
            // entry is left.
            return pEnumerator.GetObjectName() + ":" + pEnumerator.GetElementType() + ":" + pEnumerator.GetOwner() + ":" + pEnumerator.CreationTime() + ":" + pEnumerator.LastChangeDate();
        }

        private static long Time(int pYear, int pMonth, int pDay, int pHour, int pMinute)
        {
            // File time counts 100-nanosecond ticks since 1601 UTC; the Utc kind keeps the value
            // from shifting with the machine's time zone.
            return new DateTime(pYear, pMonth, pDay, pHour, pMinute, 0, DateTimeKind.Utc).ToFileTimeUtc();
        }

        [Fact]
        public void WalksUnitsHoldingMailboxesThenAUsersMailboxAndArchive()
        {
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com/Inbox");
                store.Add("Archives/alice@contoso.com/2019");
                var root = Open(store, "DC=contoso,DC=com", HierarchicalEnumeratorFlags.heoNone);

                // The first unit under the domain root comes first, and a unit's owner is reported
                // as not available.
                Assert.Equal("Sales:OrganizationalUnit:N/A:" + Time(2020, 2, 1, 8, 0) + ":" + Time(2024, 1, 15, 9, 30), Entry(root));
                var sales = (ActiveDirectoryEnumerator)root.GetChildHierarchicalEnumerator();
                Assert.Equal("Alice Smith:User:alice:" + Time(2021, 3, 10, 10, 15) + ":" + Time(2024, 5, 2, 16, 10), Entry(sales));
                var alice = (ActiveDirectoryEnumerator)sales.GetChildHierarchicalEnumerator();
                Assert.Equal("alice@contoso.com:Mailbox:alice:" + Time(2021, 3, 10, 10, 15) + ":" + Time(2024, 5, 2, 16, 10), Entry(alice));
                // The mailbox's child lists its folders; the same enumerator then moves on to the
                // archive, which reports -1 for both timestamps.
                Assert.Equal(new[] { "Inbox" }, MailStore.Names(alice.GetChildHierarchicalEnumerator()));
                Assert.Equal("alice@contoso.com (Archive):Mailbox:alice:-1:-1", Entry(alice));
                var archive = alice.GetChildHierarchicalEnumerator();
                Assert.True(archive.Next());
                // The full path is the root path given to Open joined with each display name down
                // the tree, the archive suffix included.
                Assert.Equal("Exchange:mail\\Sales\\Alice Smith\\alice@contoso.com (Archive)\\2019", archive.GetFullPath());
                // With the archive done the mailbox level is exhausted, and each parent resumes
                // after the entry it descended into: the unit yields a nested unit, the root the
                // next unit.
                Assert.False(alice.Next());
                Assert.Equal(new[] { "Sales EU" }, MailStore.Names(sales));
                Assert.Equal(new[] { "Users" }, MailStore.Names(root));
            }
        }

        [Fact]
        public void OwnerOfAUserAndOfItsMailboxIsTheSidWhenAsked()
        {
            using (var store = new MailStore())
            {
                // The SID flag replaces the account name with the security identifier as owner.
                var sales = Open(store, "OU=Sales,DC=contoso,DC=com", HierarchicalEnumeratorFlags.heoSidForOwner);
                Assert.True(sales.Next());
                var alice = sales.GetChildHierarchicalEnumerator();
                Assert.True(alice.Next());

                Assert.Equal(new[] { "S-1-5-21-1004336348-1177238915-682003330-1105", "alice@contoso.com" }, new[] { sales.GetOwner(), alice.GetObjectName() });
                // The mailbox under a user reports the same owner as the user entry itself.
                Assert.Equal(sales.GetOwner(), alice.GetOwner());
            }
        }

        [Fact]
        public void WantedAddressesKeepEachUnitHoldingThemOnce()
        {
            using (var store = new MailStore())
            {
                // A dotted domain name also works as root, and two wanted addresses in the same
                // unit still yield that unit only once.
                var root = Open(store, "contoso.com", HierarchicalEnumeratorFlags.heoNone, new List<string> { "sales(eu)@contoso.com", "alice@contoso.com" });

                Assert.Equal(new[] { "Sales" }, MailStore.Names(root));
            }
        }
    }
}
