/*
 * Holds an Azure web site as a bindable model that raises property-change notifications. Update
 * fills it from a WebSiteDto: it copies the name, SKU and host names and parses the state text
 * into a status. ModelStatus and ModelStatusText are derived from that status and are re-announced
 * whenever it changes. Most setters skip the notification when the value is unchanged, and
 * IsUpdating posts its notification to the main thread.
 */
#region

using System;
using System.Linq.Expressions;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.MobileAzureManager.Core.Assist;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Utils;

#endregion

namespace Elnono.MobileAzureManager.Core.Models
{
    public class AzureWebSite : MvxNotifyPropertyChanged, IUpdateableBy<WebSiteDto>, IUpdateable, IStatusModel,
        IAzureModel, IQuickAccessible
    {
        #region Fields

        private string _sku;

        private string _name;

        private bool _isUpdating;

        private AzureWebSpace _webSpace;
        private AzureWebSiteStatus _status;

        private string[] _enabledHostNames;

        private bool _hasQuickAccess;

        #endregion

        public AzureWebSite(WebSiteDto webSpaceDto, AzureWebSpace webSpace)
        {
            _webSpace = webSpace;
            // UniqueId is set before Update runs, because Update ignores any dto whose UniqueId
            // differs from the model's.
            UniqueId = webSpaceDto.UniqueId;

            Update(webSpaceDto);
        }

        /// <summary>
        /// UniqueId stays null here, so Update later accepts only a dto whose UniqueId is also
        /// null. The name is written straight to the field, which raises no notification.
        /// </summary>
        public AzureWebSite(string webSiteName, AzureWebSpace webSpace)
        {
            _webSpace = webSpace;
            _name = webSiteName;
        }

        public string UniqueId { get; private set; }

        public AzureWebSiteStatus Status
        {
            get { return _status; }
            set
            {
                // The two derived properties read Status, so they are announced here as well.
                // Bindings to ModelStatus or ModelStatusText depend on these extra notifications.
                if (Equals(Status, value)) return;
                _status = value;
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => ModelStatus);
                RaisePropertyChanged(() => ModelStatusText);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (Equals(Name, value)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string[] EnabledHostNames
        {
            get { return _enabledHostNames; }
            set
            {
                // Arrays compare by reference here, so assigning a new array with the same host
                // names still raises a notification.
                if (Equals(EnabledHostNames, value))
                    return;

                _enabledHostNames = value;
                RaisePropertyChanged(() => EnabledHostNames);
            }
        }

        public AzureWebSpace WebSpace
        {
            get { return _webSpace; }
            set
            {
                if (Equals(WebSpace, value))
                    return;

                _webSpace = value;
                RaisePropertyChanged(() => WebSpace);
            }
        }

        public string SKU
        {
            get { return _sku; }
            set
            {
                if (Equals(SKU, value)) return;
                _sku = value;
                RaisePropertyChanged(() => SKU);
            }
        }

        public bool IsUpdating
        {
            get { return _isUpdating; }
            set
            {
                if (Equals(IsUpdating, value)) return;
                // The field changes at once, so readers see the new value before the posted
                // notification runs.
                _isUpdating = value;

                // update on UI thread (change notification is not allowed on background thread and MVVM cross does not recognize the dispatcher change)
                Dispatcher.RequestMainThreadAction(
                    () => RaisePropertyChanged(() => IsUpdating));
            }
        }

        public bool HasQuickAccess
        {
            get { return _hasQuickAccess; }
            set
            {
                // Unlike the other setters, this one raises a notification even when the value is
                // unchanged.
                _hasQuickAccess = value;
                RaisePropertyChanged(() => HasQuickAccess);
            }
        }

        public void Update(WebSiteDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException("dto");
            }

            // string.Equals treats two nulls as equal. Any other mismatch only logs a warning and
            // leaves the model untouched.
            if (!string.Equals(dto.UniqueId, UniqueId))
            {
                Logger.LogWarning("Tried to update AzureWebSite '{0}' from unmatching dto '{1}'.", UniqueId, dto.UniqueId);
                return;
            }

            Name = dto.Name;
            SKU = dto.SKU;
            EnabledHostNames = dto.EnabledHostNames;
            var newWebSiteStatus = default(AzureWebSiteStatus); 
            // This TryParse is case-sensitive and also accepts numeric text. "Running" gives
            // Running, "running" falls back to Unknown, and "42" parses to an undefined value that
            // ModelStatus reports as Unknown.
            if (!Enum.TryParse(dto.State, out newWebSiteStatus))
            {
                newWebSiteStatus = AzureWebSiteStatus.Unknown;
                Logger.LogWarning("Unable to parse value '{0}' to website status", dto.State);
            }
            Status = newWebSiteStatus;
        }

        public string ModelStatusText { get { return Status.GetLocalizedText(); } }

        public ModelStatus ModelStatus
        {
            get
            {
                // Creating, Starting, Stopping and Deleting all map to InTransition. Unknown and
                // any status not listed fall to the default branch.
                switch (Status)
                {
                    case AzureWebSiteStatus.Creating:
                    case AzureWebSiteStatus.Starting:
                    case AzureWebSiteStatus.Stopping:
                    case AzureWebSiteStatus.Deleting:
                        return Models.ModelStatus.InTransition;
                    case AzureWebSiteStatus.Running:
                        return Models.ModelStatus.Started;
                    case AzureWebSiteStatus.Stopped:
                        return Models.ModelStatus.Stopped;
                    default:
                        return Models.ModelStatus.Unknown;
                }
            }
        }
    }
}
