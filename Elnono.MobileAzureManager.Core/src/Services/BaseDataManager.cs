/*
 * Gives derived data managers shared helpers for loading Azure request results into CacheList
 * models and for turning Azure errors into app exceptions. UpdateAsync keeps a list in sync with a
 * response. It flags every item as updating, updates or creates models by UniqueId, then removes
 * items still flagged, publishing a message for each add or delete. GetAsync only appends new
 * models. Both change a list only while holding its Semaphore through SemaphoreSlimReleaser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.Services
{
  public abstract class BaseDataManager
  {
    /// <summary>
    /// UpdateAsync publishes an ItemAddedOrDeletedMessage here for each model it adds to or removes
    /// from a list.
    /// </summary>
    protected readonly IMvxMessenger Messenger;

    protected BaseDataManager(IMvxMessenger messenger)
    {
      Messenger = messenger;
    }

    /// <summary>
    /// Chooses the exception by ErrorCode. A null error gives null, and any code without a case is
    /// logged as a warning and becomes CommunicationException with Unknown.
    /// </summary>
    protected virtual AppException ConvertToAppException(AzureError error)
    {
      Dalveno.Logger.LogVerbose("BaseDataManager.HandleAzureError");

      if (error == null)
        return null;

      AppException convertedException;

      switch (error.ErrorCode)
      {
        // These codes all come from a malformed request, so they map to UnhandledException.
        case AzureErrorCode.MissingOrIncorrectVersionHeader:
        case AzureErrorCode.InvalidXmlRequest:
        case AzureErrorCode.MissingOrInvalidRequiredQueryParameter:
        case AzureErrorCode.InvalidHttpVerb:
        case AzureErrorCode.BadRequest:
          convertedException = new UnhandledException();
          break;
        case AzureErrorCode.ServerBusy:
          convertedException = new CommunicationException(CommunicationFailure.RequestFailed);
          break;
        case AzureErrorCode.AuthenticationFailed:
          convertedException = new AuthenticationException(AuthenticationFailure.NotAuthenticated);
          break;
        case AzureErrorCode.NotFound:
          convertedException = new DataException(DataFailure.NotFound);
          break;
        case AzureErrorCode.InternalError:
          convertedException = new CommunicationException(CommunicationFailure.ServerError);
          break;
        case AzureErrorCode.OperationTimedOut:
          convertedException = new CommunicationException(CommunicationFailure.Timeout);
          break;
        case AzureErrorCode.SubscriptionDisabled:
          // Breaks into an attached debugger, then treats a disabled subscription the same as a
          // failed authentication.
          System.Diagnostics.Debugger.Break();
          convertedException = new AuthenticationException(AuthenticationFailure.NotAuthenticated);
          break;
        case AzureErrorCode.ConflictError:
          convertedException = new CommunicationException(CommunicationFailure.Conflict);
          break;
        default:
          Dalveno.Logger.LogWarning("Unspecified communication failure for azure response.");
          convertedException = new CommunicationException(CommunicationFailure.Unknown);
          break;
      }
      return convertedException;
    }

    /// <summary>
    /// Tests flags bitwise. With input 6 (binary 110) and matchTo 2 (binary 010) the AND is 2, so
    /// the result is true. A matchTo of zero always gives false.
    /// </summary>
    protected static bool IsSet(AzureErrorSeverity input, AzureErrorSeverity matchTo)
    {
      return (Convert.ToUInt32(input) & Convert.ToUInt32(matchTo)) != 0;
    }

    #region UpdateAsync
    /// <summary>
    /// Works as mark and sweep. For example, a list holding A and B with a response holding B and C
    /// updates B, creates C and removes A.
    /// </summary>
    protected async Task<AzureError> UpdateAsync<TChild, TDto>(CacheList<TChild> childList,
      Func<Task<ItemsResponse<TDto>>> requestFunc, Func<TDto, Task<TChild>> createNewModelFunc)
      where TDto : class, IDto where TChild : IUpdateableBy<TDto>
    {
      //Set up the ito list for use
      if (childList == null)
        childList = new CacheList<TChild>();

      //Set all elements to updating = true
      SetIsUpdatingAllElements(childList, true);

      // Declared outside the try so the response is still in scope once the request has succeeded.
      ItemsResponse<TDto> response;
      try
      {
        //Make the request
        response = await requestFunc();

        //On an error, reset the updating flags and return the error
        if (response.HasError)
        {
          // Clears the flags before returning early, because the removal sweep that would
          // otherwise use them does not run.
          SetIsUpdatingAllElements(childList, false);
          return response.Error;
        }
      }
      catch
      {
        // On an exception the flags are cleared so items are not left marked as updating, then the
        // exception is rethrown.
        SetIsUpdatingAllElements(childList, false);
        throw;
      }

      //If there are items, load them into the model
      if (response.Items == null)
        return null;

      //Load the changes into the model
      using (SemaphoreSlimReleaser.Create(childList.Semaphore))
      {
        foreach (var dto in response.Items)
        {
          //Try to get our object from the list
          var model = childList.FirstOrDefault(c => c.UniqueId == dto.UniqueId);

          //Create a new item if necessary
          if (model == null)
          {
            // createNewModelFunc is awaited while the semaphore is still held.
            model = await createNewModelFunc(dto);
            childList.Add(model);
            Messenger.Publish(new ItemAddedOrDeletedMessage<TChild>(this) {NewItem = model});
          }
          else
          {
            //It already existed, update it!
            model.Update(dto);
            // Clearing the flag is what keeps an existing item out of the removal sweep below.
            model.IsUpdating = false;
          }
        }

        //Remove all items that weren't updated
        childList.Where(c => c.IsUpdating).ToArray().ForEach(i =>
        {
          // Removal runs over a ToArray snapshot, so changing childList does not disturb the Where
          // enumeration.
          childList.Remove(i);
          Messenger.Publish(new ItemAddedOrDeletedMessage<TChild>(this) {DeletedItem = i});
        });
      }

      // A null result tells the caller there was no error.
      return null;
    }
    #endregion

    #region SetIsUpdatingAllElements
    /// <summary>
    /// A null list is ignored.
    /// </summary>
    protected static void SetIsUpdatingAllElements<T>(CacheList<T> itemList, bool isUpdating) where T : IUpdateable
    {
      if (itemList == null)
        return;

      itemList.ForEach(item => { item.IsUpdating = isUpdating; });
    }
    #endregion

    #region GetListAsync
    /// <summary>
    /// No matching or removal is done: each DTO becomes a new model that is appended, so loading
    /// into a list that already holds items can duplicate them.
    /// </summary>
    protected async Task<AzureError> GetAsync<TModel, TDto>(CacheList<TModel> list, Func<Task<ItemsResponse<TDto>>> requestFunc,
      Func<TDto, Task<TModel>> createNewModelFunc)
    {
      //Make the request
      var response = await requestFunc();

      //If there is no error and there are items, load them into the model
      if (!response.HasError && response.Items != null)
      {
        //Load the changes into the model
        using (SemaphoreSlimReleaser.Create(list.Semaphore))
        {
          //Load the changes into the model
          foreach (var dto in response.Items)
          {
            var m = await createNewModelFunc(dto);
            list.Add(m);
          }
        }
      }

      // Returns response.Error whether or not any items were loaded.
      return response.Error;
    }
    #endregion
  }
}
