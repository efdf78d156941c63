/*
 * Checks that a DTO's unique id joins its type name and key parts with dots, and that
 * UniqueId.Parse turns such an id back into a typed DTO with the same parts. TryParse is expected
 * to refuse null, empty, web space ids with or without an extra part, and an id with an empty
 * middle part, leaving the out value null.
 */
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Utils;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    public class UniqueIdTests
    {
        [Fact]
        public void WebSiteId_IsFormattedFromItsPartsAndParsedBack()
        {
            var site = new WebSiteDto { SubscriptionId = "s1", WebSpaceName = "westeuropewebspace", Name = "contoso-blog" };

            // A site id has four parts (type name, subscription, web space, site name), while the
            // web space id below has one part fewer.
            Assert.Equal("WebSiteDto.s1.westeuropewebspace.contoso-blog", site.UniqueId);
            Assert.Equal("WebSpaceDto.s1.westeuropewebspace", new WebSpaceDto { SubscriptionId = "s1", Name = "westeuropewebspace" }.UniqueId);
            var parsed = UniqueId.Parse<WebSiteDto>(site.UniqueId);
            Assert.Equal(new[] { "s1", "westeuropewebspace", "contoso-blog" }, new[] { parsed.SubscriptionId, parsed.WebSpaceName, parsed.Name });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("WebSpaceDto.s1.westeuropewebspace")]
        [InlineData("WebSpaceDto.s1.westeuropewebspace.extra")]
        [InlineData("WebSiteDto.s1..contoso-blog")]
        public void TryParse_RejectsWrongFormatsAndTypes(string uniqueId)
        {
            Assert.False(UniqueId.TryParse(uniqueId, out var dto));
            Assert.Null(dto);
        }
    }
}
