/*
 * Base for Azure management requests. A subclass supplies the HTTP operation, a path relative to
 * Azure.ServiceUrl and optionally a body. ToRestRequest combines these into a RestRequest whose
 * content type is always application/xml. Certificate is not copied into that request.
 */
using System;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.RestApi;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public abstract class AzureServiceRequest
    {
        public ICertificate Certificate { get; set; }

        public string SubscriptionId { get; set; }

        protected abstract RestOperation Operation { get; }

        protected abstract Uri RelativeRequestUri { get; }

        /// <summary>
        /// Null by default, for requests without a payload; subclasses override it to send XML.
        /// </summary>
        public virtual string Body
        {
            get { return null; }
        }

        public RestRequest ToRestRequest()
        {
            return new RestRequest
            {
                Operation = Operation,
                RequestUri = new Uri(new Uri(Azure.ServiceUrl), RelativeRequestUri),
                Body = Body,
                ContentType = "application/xml"
            };
        }
    }
}
