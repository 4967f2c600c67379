/*
 * Checks that the factory hands out a flat walk of mailboxes, then archives, then public folders
 * when no directory structure is asked for, and a walk of the directory's units when the structure
 * flag is set. An unresolvable host name makes both factory methods throw a web exception.
 */
namespace ExchangeEnumerator.Tests
{
    using System.Net;

    using ExchangeEnumeratorProgram;
    using Xunit;

    /// <summary>
    /// The factory the host creates, on the test directory and a store
    /// </summary>
    public class EnumeratorFactoryTests
    {
        [Fact]
        public void HandsOutTheFlatWalkOfTheDirectorysMailboxesOrTheWalkOfItsUnits()
        {
            TestDirectory.Use();
            var factory = new EnumeratorFactory();
            using (var store = new MailStore())
            {
                foreach (var address in new[] { "alice@contoso.com", "bob@contoso.com", "nina@northwind.com", "sales(eu)@contoso.com", "Archives/bob@contoso.com" })
                {
                    store.Add(address);
                }

                // Only one archive folder exists, so one archive entry follows the mailboxes, and
                // the public folder comes last.
                store.Add("Public Folders/pf");

                var flat = factory.createEnumeratorWithCredentials("alice@contoso.com", "secret", store.Url, HierarchicalEnumeratorFlags.heoNone, true);
                var tree = factory.createEnumerator(store.Url, HierarchicalEnumeratorFlags.heoIncludeADStructure, true);

                Assert.Equal(new[] { "alice@contoso.com", "bob@contoso.com", "nina@northwind.com", "sales(eu)@contoso.com", "bob@contoso.com (Archive)", "pf" }, MailStore.Names(flat));
                Assert.Equal(new[] { "Sales", "Users" }, MailStore.Names(tree));
                // The trailing boolean is optional here; both calls fail on the bad host before
                // any entry is read.
                Assert.Throws<WebException>(() => factory.createEnumeratorWithCredentials("alice", "secret", "mail.invalid", HierarchicalEnumeratorFlags.heoNone));
                Assert.Throws<WebException>(() => factory.createEnumerator("mail.invalid", HierarchicalEnumeratorFlags.heoSidForOwner));
            }
        }
    }
}
