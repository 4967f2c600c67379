/*
 * Tests the rules the walks depend on: how page sizes adapt to timing and fill, how a service is
 * cloned, and how element types and domain names derive from distinguished names. The page size
 * test first drives the shared static sizes to their bounds by repeated calls, so the sizes left
 * behind by other tests do not matter once a bound is reached.
 */
namespace ExchangeEnumerator.Tests
{
    using System;
    using System.Net;

    using Cysaren.Enumerators.Exchange;
    using ExchangeEnumeratorProgram;
    using Microsoft.Exchange.WebServices.Data;
    using Xunit;

    /// <summary>
    /// Rules the walks rest on
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void PageSizesShrinkWhenSlowAndGrowWhenFullAndFastWithinBounds()
        {
            // Twenty calls with a first argument of 30 and no items returned drive the item page
            // size to its floor; one more leaves it there.
            for (int i = 0; i < 20; i++)
            {
                PagingHelper.SettlePagingOfItems(30, 0);
            }

            int smallest = PagingHelper.NumberOfItems;
            PagingHelper.SettlePagingOfItems(30, 0);
            Assert.Equal(smallest, PagingHelper.NumberOfItems);
            // A call with a first argument of 0 that filled the page doubles the size.
            PagingHelper.SettlePagingOfItems(0, smallest);
            Assert.Equal(smallest * 2, PagingHelper.NumberOfItems);
            PagingHelper.SettlePagingOfItems(5, smallest * 2);
            PagingHelper.SettlePagingOfItems(0, smallest * 2 - 1);
            Assert.Equal(smallest * 2, PagingHelper.NumberOfItems);

            for (int i = 0; i < 20; i++)
            {
                // Calls with a first argument of 0 and a full page grow the folder page size to
                // its ceiling; one with 30 then halves it.
                PagingHelper.SettlePagingOfFolders(0, PagingHelper.NumberOfFolders);
            }

            int largest = PagingHelper.NumberOfFolders;
            PagingHelper.SettlePagingOfFolders(0, largest);
            Assert.Equal(largest, PagingHelper.NumberOfFolders);
            PagingHelper.SettlePagingOfFolders(30, largest);
            Assert.Equal(largest / 2, PagingHelper.NumberOfFolders);
            // The fixed first-version page size lies strictly between the adaptive floor and
            // ceiling.
            Assert.InRange(Constants.cNumberOfElementsToQuery, smallest + 1, largest - 1);
        }

        [Fact]
        public void CloneServiceCopiesUrlImpersonationAndOnlyExplicitCredentials()
        {
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Url = new Uri("https://mail.contoso.com/EWS/Exchange.asmx"),
                ImpersonatedUserId = new ImpersonatedUserId("bob@contoso.com"),
                Credentials = new NetworkCredential("alice", "secret"),
            };

            // The clone copies URL, impersonation and explicit credentials; with default
            // credentials on, the clone uses those and carries no explicit credentials.
            var clone = Cysaren.Enumerators.ExchangeEnumerator.cloneService(service);
            service.UseDefaultCredentials = true;
            var defaultClone = Cysaren.Enumerators.ExchangeEnumerator.cloneService(service);

            Assert.Equal(new object[] { service.Url, service.ImpersonatedUserId, service.Credentials, false }, new object[] { clone.Url, clone.ImpersonatedUserId, clone.Credentials, clone.UseDefaultCredentials });
            Assert.True(defaultClone.UseDefaultCredentials);
            Assert.Null(defaultClone.Credentials);
        }

        /// <summary>
        /// A leading DC= marks a domain and OU= a unit, matched case-sensitively as the lowercase
        /// ou= case shows; a CN= object is a user only when its category names the Person schema
        /// class.
        /// </summary>
        [Theory]
        [InlineData("DC=corp,DC=example", null, TElementType.Domain)]
        [InlineData("OU=Sales,DC=corp,DC=example", null, TElementType.OrganizationalUnit)]
        [InlineData("CN=Alice,OU=Sales,DC=corp", "CN=Person,CN=Schema,CN=Configuration,DC=corp", TElementType.User)]
        [InlineData("CN=Printers,DC=corp", "CN=Container,CN=Schema,CN=Configuration,DC=corp", TElementType.None)]
        [InlineData("ou=Sales,DC=corp", null, TElementType.None)]
        public void ElementTypeComesFromDistinguishedNameAndCategory(string pDistinguishedName, string pCategory, TElementType pExpected)
        {
            var objectClass = new ObjectClass(pDistinguishedName, "name") { ObjectCategory = pCategory };

            Assert.Equal(pExpected, objectClass.ElementType);
        }

        [Fact]
        public void DomainIsShownDottedAndFirstPartIsTheObjectsOwn()
        {
            // DC components are joined with dots; the first part keeps an escaped comma instead of
            // splitting on it.
            Assert.Equal("corp.example.com", ObjectClass.DistinguishedNameToDomain("DC=corp,DC=example,DC=com"));
            Assert.Equal("OU=Sales", new ObjectClass("OU=Sales,DC=corp,DC=example", "Sales").DistinguishedNameFirstPart);
            Assert.Equal(@"CN=Smith\, John", new ObjectClass(@"CN=Smith\, John,OU=Sales,DC=corp,DC=example", "Smith, John").DistinguishedNameFirstPart);
        }
    }
}
