/*
 * Turns web space and web site DTOs into dot-joined string ids that start with the DTO's type
 * name, and rebuilds a WebSiteDto from such an id. CreateFrom passes the fields through
 * CreateFromStrings. Parse, its generic form and TryParse all go through Split, which demands an
 * exact part count, and then match the first part against the type name.
 */
using System;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.Utils
{
    public static class UniqueId
    {
        private const string Separator = ".";

        // Dto<->UniqueId methods

        private static string CreateFromStrings(params string[] strings)
        {
            if (strings == null)
                throw new ArgumentNullException();

            var id = string.Empty;

            // Appends a separator after each part, so "WebSiteDto", "s1", "ws", "site" first gives
            // "WebSiteDto.s1.ws.site." with a trailing dot.
            strings.ForEach(s => id += s + Separator);

            // Cuts that one trailing separator off.
            return id.Substring(0, id.Length - Separator.Length);
        }

        private static string[] Split(string uniqueId, int expectedNumberOfParts)
        {
            if (string.IsNullOrEmpty(uniqueId))
                throw new ArgumentException("uniqueId was null or empty!");

            // Empty parts are dropped, so an empty field or a field holding a dot changes the
            // count and the id is rejected below.
            var parts = uniqueId.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != expectedNumberOfParts)
                throw new ArgumentException(string.Format("uniqueId '{0}' had wrong format!", uniqueId));

            return parts;
        }

        // WebSpaceDto

        public static string CreateFrom(WebSpaceDto item)
        {
            return CreateFromStrings(item.GetType().Name, item.SubscriptionId, item.Name);
        }
        
        // WebSiteDto

        public static string CreateFrom(WebSiteDto item)
        {
            return CreateFromStrings(item.GetType().Name, item.SubscriptionId, item.WebSpaceName, item.Name);
        }

        // Parse

        /// <summary>
        /// Re-create dto from uniqueId.
        /// </summary>
        /// <exception cref="ArgumentException">uniqueId was null or has wrong format.</exception>
        /// <returns>cloned dto.</returns>
        public static TDto Parse<TDto>(string uniqueId) where TDto : class, IDto
        {
            // Uses as, so a DTO of a type other than TDto yields null instead of throwing.
            return Parse(uniqueId) as TDto;
        }

        /// <summary>
        /// Try to re-create dto from uniqueId.
        /// </summary>
        /// <returns><c>true</c> = success; <c>false</c> = uniqueId was null or has wrong format.</returns>
        public static bool TryParse(string uniqueId, out IDto dto)
        {
            try
            {
                // Any exception from Parse, including the wrong-format and unknown-type ones,
                // turns into false with a null dto.
                dto = Parse(uniqueId);
                return true;
            }
            catch (Exception)
            {
                dto = null;
                return false;
            }
        }

        /// <summary>
        /// Re-create dto from uniqueId.
        /// </summary>
        /// <returns>cloned dto.</returns>
        public static IDto Parse(string uniqueId)
        {
            // Only four-part ids pass, matching the WebSiteDto layout of type name, subscription,
            // web space and name.
            var parts = Split(uniqueId, 4);

            if (parts[0] == (typeof(WebSiteDto)).Name)
            {
                // WebSiteDto
                try
                {
                    return new WebSiteDto
                    {
                        SubscriptionId = parts[1],
                        WebSpaceName = parts[2],
                        Name = parts[3]
                    };
                }
                catch (Exception ex)
                {
                    Dalveno.Logger.LogWarning(ex, "cannot parse WebSiteDto from UniqueId '{0}'", uniqueId);
                    return null;
                }
            }

            // Four-part ids whose first part is not the WebSiteDto type name end here.
            throw new InvalidCastException(string.Format("Can not parse Dto from UniqueId of type '{0}'", parts[0]));
        }
    }
}
