namespace ExchangeEnumerator.Tests
{
    using System;
    using System.Net;

    using ExchangeEnumeratorProgram;
    using Xunit;

    /// <summary>
    /// The factory the host creates. Domain discovery fails on Mono, and the directory lookups keep
    /// their first result for the process, so each lookup class is reached once here only.
    /// </summary>
    public class EnumeratorFactoryTests
    {
        [Fact]
        public void FlatWalkAsksExchangeFirstAndDirectoryWalkAsksTheDirectoryFirst()
        {
            var factory = new EnumeratorFactory();
            using (var store = new MailStore())
            {
                store.Add("alice@contoso.com");

                Assert.Throws<WebException>(() => factory.createEnumeratorWithCredentials("alice", "secret", "mail.invalid", HierarchicalEnumeratorFlags.heoNone));
                Assert.Throws<WebException>(() => factory.createEnumerator("mail.invalid", HierarchicalEnumeratorFlags.heoSidForOwner));
                var flat = Assert.Throws<NotImplementedException>(() => factory.createEnumeratorWithCredentials("alice@contoso.com", "secret", store.Url, HierarchicalEnumeratorFlags.heoNone, true));
                var tree = Assert.Throws<NotImplementedException>(() => factory.createEnumerator("mail.invalid", HierarchicalEnumeratorFlags.heoIncludeADStructure));

                Assert.Contains("ADLib.GetAllMailboxes", flat.StackTrace);
                Assert.Contains("AdLib.GetDomains", tree.StackTrace);
            }
        }
    }
}
