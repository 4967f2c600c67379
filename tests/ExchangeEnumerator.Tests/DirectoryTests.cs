/*
 * Tests the two directory lookup helpers against the test directory, which the constructor selects
 * before every test. Both return mailboxes in the same order, one as objects carrying account name
 * and SID, the other as address strings. An address with no match, a wildcard included, yields an
 * empty string. The last test clears the cached domain list through reflection to force a fresh
 * lookup.
 */
namespace ExchangeEnumerator.Tests
{
    using System;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using System.Reflection;

    using ExchangeEnumeratorProgram;
    using Xunit;

    /// <summary>
    /// Lookups of AdLib and ADLib on the test directory
    /// </summary>
    public class DirectoryTests
    {
        public DirectoryTests()
        {
            TestDirectory.Use();
        }

        [Fact]
        public void AdLibFindsMailboxesWithOwnerDataButNoSystemMailbox()
        {
            var mailboxes = AdLib.GetAllMailboxes();

            // No system mailbox appears among the results, only user and shared mailboxes.
            Assert.Equal(new[] { "alice@contoso.com", "sales(eu)@contoso.com", "bob@contoso.com", "nina@northwind.com" }, mailboxes.Select(mailbox => mailbox.Mail));
            Assert.Equal(new[] { "alice", "S-1-5-21-1004336348-1177238915-682003330-1105" }, new[] { mailboxes[0].SamAccountName, mailboxes[0].Sid });
            Assert.Equal("sales.eu", AdLib.GetValueByMailbox("sales(eu)@contoso.com", "sAMAccountName"));
            // A wildcard is not expanded into a match; no match gives an empty string.
            Assert.Equal(string.Empty, AdLib.GetValueByMailbox("*@contoso.com", "sAMAccountName"));
        }

        [Fact]
        public void ADLibTakesThePrimaryProxyAddressAndFindsItsOwner()
        {
            Assert.Equal(new[] { "alice@contoso.com", "sales(eu)@contoso.com", "bob@contoso.com", "nina@northwind.com" }, ADLib.GetAllMailboxes());
            Assert.Equal("nina", ADLib.GetOwnerByMailbox("nina@northwind.com"));
            Assert.Equal(string.Empty, ADLib.GetOwnerByMailbox("a.smith@contoso.com"));
        }

        [Fact]
        public void ATrustedForestTheDirectoryDoesNotHoldIsSkippedAndAFailedLookupIsTriedAgain()
        {
            // The domain list is cached in a private static field; clearing it and the file path
            // makes the next lookup throw, and that failure must not be cached, or the lookup
            // after the path is restored would not succeed.
            typeof(AdLib).GetField("m_Domains", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("DIRECTORY_LDIF", null);
            Assert.Throws<ActiveDirectoryObjectNotFoundException>(() => AdLib.GetDomains());
            TestDirectory.Use();

            // ADLib skips it too: its mailboxes above reach past it into northwind.com.
            Assert.Equal(new[] { "contoso.com", "northwind.com" }, AdLib.GetDomains());
        }
    }
}
