/*
 * Error raised when deleting cloud services fails, carrying the services involved; GetFailure
 * returns null.
 */
using System.Collections.Generic;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.ErrorHandling
{
    public class CloudServiceDeleteFailedException: AppException
    {
        public IList<CloudService> CloudServices { get; private set; }

        /// <summary>
        /// The params array becomes the list directly, so the list is fixed-size and Add or Remove
        /// on CloudServices throws.
        /// </summary>
        public CloudServiceDeleteFailedException(string customMessage = null, params CloudService[] cloudServices)
            :base(customMessage)
        {
            CloudServices = cloudServices;
        }

        /// <summary>
        /// Chosen when only services are passed; it gives the base a null message.
        /// </summary>
        public CloudServiceDeleteFailedException(params CloudService[] cloudServices)
            :base (null)
        {
            CloudServices = cloudServices;
        }

        public override string GetFailure()
        {
            return null;
        }
    }
}
