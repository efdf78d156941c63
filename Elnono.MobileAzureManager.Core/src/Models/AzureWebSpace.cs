/*
 * Models a web space belonging to a subscription and raises change notifications when its
 * properties are set, so bound views can refresh. Instances are built either from a DTO or from
 * just a name. The DTO constructor fixes UniqueId and then hands off to Update. Update only copies
 * values from a DTO whose UniqueId matches the one already held.
 */
#region Using Directives

using System;
using System.Linq;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;

#endregion

namespace Elnono.MobileAzureManager.Core.Models
{
    #region Using Directives

    using System;
    using System.Linq;

    using Cirrious.MvvmCross.ViewModels;

    using Elnono.AppFactory.Framework.Core;
    using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
    using Elnono.MobileAzureManager.Core.Services;

    #endregion

    public class AzureWebSpace : MvxNotifyPropertyChanged, IUpdateableBy<WebSpaceDto>, IAzureModel 
    {

        #region Fields

        private bool _isUpdating;

        private string _name;

        private string _geoRegion;

        private AzureSubscription _subscription;

        #endregion

        #region Properties

        /// <summary>
        /// Neither constructor assigns this list, so it stays null until something sets it.
        /// </summary>
        public CacheList<AzureWebSite> WebSites { get; set; }

        /// <summary>
        /// This is the key that Update matches against, so only the DTO constructor and Update ever
        /// write it.
        /// </summary>
        public string UniqueId { get; private set; }

        public string GeoRegion
        {
            get
            {
                return _geoRegion;
            }

            set
            {
                _geoRegion = value;
                RaisePropertyChanged(() => GeoRegion);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public AzureSubscription Subscription
        {
            get { return _subscription; }
            // Both constructors write _subscription directly, so no change notification is raised
            // for the initial value.
            private set
            {
                _subscription = value;
                RaisePropertyChanged(() => Subscription);
            }
        }

        public bool IsUpdating
        {
            get
            {
                return _isUpdating;
            }

            set
            {
                _isUpdating = value;
                RaisePropertyChanged(() => IsUpdating);
            }
        }

#endregion

        /// <summary>
        /// UniqueId must be assigned before Update runs, because Update compares it with
        /// dto.UniqueId. If it were left null, a DTO with id "abc" would be skipped and GeoRegion
        /// would stay unset. A null dto throws NullReferenceException at dto.Name, before Update's
        /// own check is reached.
        /// </summary>
        public AzureWebSpace(WebSpaceDto dto, AzureSubscription subscription)
        {
            _subscription = subscription;
            Name = dto.Name;
            UniqueId = dto.UniqueId;
            Update(dto);
        }

        /// <summary>
        /// Leaves UniqueId null, so a later Update only accepts a DTO whose UniqueId is also null,
        /// because string.Equals(null, null) is true.
        /// </summary>
        public AzureWebSpace(string webSpaceName, AzureSubscription subscription)
        {
            _subscription = subscription;
            _name = webSpaceName;
        }

        #region Update

        public void Update(WebSpaceDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException("dto");
            }

            // The comparison is ordinal and case-sensitive, so "ws1" versus "WS1" counts as a
            // mismatch and leaves every property untouched.
            if (!string.Equals(dto.UniqueId, UniqueId))
            {
                Dalveno.Logger.LogWarning("Tried to update AzureWebSpace '{0}' from unmatching dto '{1}'.", UniqueId, dto.UniqueId);
                return;
            }

            UniqueId = dto.UniqueId;
            Name = dto.Name;
            GeoRegion = dto.GeoRegion;
        }

        #endregion
    }
}
