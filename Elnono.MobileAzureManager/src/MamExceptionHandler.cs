/*
 * Routes exceptions raised in the app to logging, tracking, error-log sending and user dialogs.
 * HandleCommonExceptionsAsync first unwraps an AggregateException to its first inner exception. It
 * then passes an AppException to HandleAppExceptionsAsync and anything else to
 * HandleOtherExceptionsAsync, and shows a dialog itself when either returns false.
 * HandleAppExceptionsAsync picks specific dialogs for conflict responses and for failed virtual
 * machine or cloud service deletions. Otherwise both handlers ask IsInterestingException whether
 * to track the exception and send a log. The injected services cover log sending and custom
 * dialogs, while logging, tracking and most dialogs go through static members of Dalveno.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Resources;

using Elnono.MobileAzureManager.Core;

using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager
{
	public class MamExceptionHandler : BaseExceptionHandler
	{
		private readonly IErrorLogSendService _errorLogSendService;
		private readonly AppFactory.Framework.Core.Services.IMessageDialogService _messageDialogService;

		public MamExceptionHandler(IErrorLogSendService errorLogSendService, AppFactory.Framework.Core.Services.IMessageDialogService messageDialogService)
		{
			_errorLogSendService = errorLogSendService;
			_messageDialogService = messageDialogService;
		}

		public override async Task HandleCommonExceptionsAsync(Exception exception)
		{
			var aggregateException = exception as AggregateException;
			if (aggregateException != null)
			{
				// Only the first inner exception is kept and any others are ignored, so the
				// AggregateException loop in HandleOtherExceptionsAsync is reached only when one
				// AggregateException was nested inside another.
				exception = exception.InnerException;
			}

			var appException = exception as AppException;
			if (appException != null)
			{
				// False means no specific dialog was shown and the exception was not interesting,
				// so the exception's own UserMessage is shown instead.
				if (!await HandleAppExceptionsAsync(appException))
				{
					Dalveno.Logger.LogVerbose("AppException '{0}' was not handled by viewmodel.", appException);
					await Dalveno.MessageDialog.ShowAsync(appException.UserMessage);
				}
			}
			else
			{
				// Not an app exception

				if (!await HandleOtherExceptionsAsync(exception))
				{
					// Not due to application behavior (InvalidCredentialsException etc)
					// so undertake standard CommonExceptions UI processing for unexpected errors

					Dalveno.Logger.LogCritical(exception, "Unknown exception was not handled by app.");

					// A new UnhandledException is created only to borrow its generic UserMessage;
					// the original exception is not wrapped in it.
					appException = new UnhandledException();
					await Dalveno.MessageDialog.ShowAsync(appException.UserMessage);
				}
			}
		}

		protected override async Task<bool> HandleOtherExceptionsAsync(Exception exception)
		{
			Dalveno.Logger.LogError(exception, "MamExceptionHandler => HandleOtherExceptions:");

			//resolve aggregate exceptions and list there inner exceptions in message
			if (exception is AggregateException)
			{
				// The first AppException found among the inner exceptions decides the result, and
				// later ones are skipped. If none is found, the aggregate itself falls through to
				// the interest check, which accepts it because it is not an AppException.
				foreach (Exception currentException in ((AggregateException) exception).InnerExceptions)
				{
					Dalveno.Logger.LogError(currentException, " >> ");

					var currentAppException = currentException as AppException;
					if (currentAppException != null)
					{
						Dalveno.Logger.LogError(currentException,
							"Found AppException => showing text of first message and ignore other exceptions!");

						bool result = await HandleAppExceptionsAsync(currentAppException);

						return result;
					}
				}
			}

			// Exception was not handled locally by view model
			if (IsInterestingException(exception))
			{
				Dalveno.Tracker.TrackException(exception);
				// try to send it
				if (await _errorLogSendService.CanSendLog())
				{
					// The log is sent with the generic unknown-error text rather than the
					// exception's message.
					await _errorLogSendService.SendLog(CoreErrorMessages.UnknownError);
				}

				// Returns true even when no log could be sent, so the caller shows no fallback
				// dialog.
				return true;
			}

			// Only an AppException that IsInterestingException rejects can reach this line,
			// because every other exception counts as interesting.
			return false;
		}

		/// <summary>
		/// Handles the app exceptions asynchronous.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns></returns>
		protected override async Task<bool> HandleAppExceptionsAsync(AppException exception)
		{
			Dalveno.Logger.LogError(exception, "MamExceptionHandler => HandleAppExceptionsAsync:");

			var communicationException = exception as CommunicationException;
			// A conflict response is checked before the interest test, so it is never tracked or
			// sent as a log.
			if (communicationException != null && communicationException.Failure == CommunicationFailure.ConflictResponse)
			{
				await _messageDialogService.ShowCustomDialogAsync(MamCustomDialogKeys.AzureConflict);
				return true;
			}

			var virtualMachineException = exception as VirtualMachinesDeleteFailedException;
			if (virtualMachineException != null)
			{
				return await HandleVirtualMachinesDeleteFailedException(virtualMachineException);
			}

			var cloudServiceException = exception as CloudServiceDeleteFailedException;
			if (cloudServiceException != null)
			{
				return await HandleCloudServiceDeleteFailedException(cloudServiceException);
			}

			if (IsInterestingException(exception))
			{
				Dalveno.Tracker.TrackException(exception);
				// try to send it
				if (await _errorLogSendService.CanSendLog())
				{
					// Unlike the non-app path, the exception's own UserMessage is sent with the
					// log.
					await _errorLogSendService.SendLog(exception.UserMessage);
				}
				// True tells the caller not to show its own dialog, whether or not a log was sent.
				return true;
			}
			// Exceptions were not handled
			return false;
		}

		/// <summary>
		/// Handles the cloud service delete failed exception.
		/// </summary>
		/// <param name="cloudServiceDeleteFailedException">The cloud service delete failed exception.</param>
		/// <returns></returns>
		private async Task<bool> HandleCloudServiceDeleteFailedException(CloudServiceDeleteFailedException cloudServiceDeleteFailedException)
		{
			// A null or empty list returns false, which makes HandleCommonExceptionsAsync show the
			// exception's UserMessage instead.
			if (cloudServiceDeleteFailedException.CloudServices == null || cloudServiceDeleteFailedException.CloudServices.Count < 1)
				return false;

			if (cloudServiceDeleteFailedException.CloudServices.Count == 1)
			{
				string message = Core.Resources.CoreStrings.UserMessage_DeleteCloudServiceFailure_Message_Singular;

				// The singular text is used as a format string, and the single service name fills
				// its placeholder.
				await Dalveno.MessageDialog.ShowAsync(Core.Resources.CoreStrings.UserMessage_DeleteCloudServiceFailure_Title, string.Format(message, cloudServiceDeleteFailedException.CloudServices[0].Name));
				return true;
			}

			// For two or more services named "a" and "b", the text is the plural header followed
			// by "a" and "b", each ending in a line break. Nothing separates the header from "a"
			// unless the resource text ends with one.
			var messageBuilder = new StringBuilder(Core.Resources.CoreStrings.UserMessage_DeleteCloudServiceFailure_Message_Plural);
			foreach (CloudService item in cloudServiceDeleteFailedException.CloudServices)
			{
				messageBuilder.AppendLine(item.Name);
			}

			await _messageDialogService.ShowAsync(Core.Resources.CoreStrings.UserMessage_DeleteCloudServiceFailure_Title, messageBuilder.ToString());
			return true;
		}


		/// <summary>
		/// Handles the virtual machines delete failed exception.
		/// </summary>
		/// <param name="virtualMachinesDeleteFailedException">The virtual machines delete failed exception.</param>
		/// <returns>Task.</returns>
		private async Task<bool> HandleVirtualMachinesDeleteFailedException(VirtualMachinesDeleteFailedException virtualMachinesDeleteFailedException)
		{
			// Follows the same empty, singular and plural rules as the cloud service handler, but
			// lists each machine's RoleName.
			if (virtualMachinesDeleteFailedException.VirtualMachines == null || virtualMachinesDeleteFailedException.VirtualMachines.Count < 1)
				return false;

			if (virtualMachinesDeleteFailedException.VirtualMachines.Count == 1)
			{
				string message = Core.Resources.CoreStrings.UserMessage_DeleteVMFailure_Message_Singular;

				await Dalveno.MessageDialog.ShowAsync(Core.Resources.CoreStrings.UserMessage_DeleteVMFailure_Title, string.Format(message, virtualMachinesDeleteFailedException.VirtualMachines[0].RoleName));
				return true;
			}

			var messageBuilder = new StringBuilder(Core.Resources.CoreStrings.UserMessage_DeleteVMFailure_Message_Plural);
			foreach (VirtualMachine virtualMachine in virtualMachinesDeleteFailedException.VirtualMachines)
			{
				messageBuilder.AppendLine(virtualMachine.RoleName);
			}

			await _messageDialogService.ShowAsync(Core.Resources.CoreStrings.UserMessage_DeleteVMFailure_Title, messageBuilder.ToString());
			return true;
		}

		/// <summary>
		/// Determines whether [is interesting exception] [the specified exception].
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns><c>true</c> if [is interesting exception] [the specified exception]; otherwise, <c>false</c>.</returns>
		private static bool IsInterestingException(Exception exception)
		{
			// Any exception outside the AppException hierarchy counts as an unexpected crash and
			// is always interesting.
			if (!(exception is AppException))
			{
				// Remember this is an unchecked crash
				return true;
			}
			if (exception is UnhandledException)
			{
				return true;
			}
			//Exceptions occur external communication occur
			var communicationException = exception as CommunicationException;
			if (communicationException != null)
			{
				// Timeouts, unauthorized responses, connection failures and missing internet are
				// treated as expected and are not reported. Any other failure, such as a conflict,
				// is interesting, while all other AppException types fall through to false.
				switch (communicationException.Failure)
				{
					case CommunicationFailure.Timeout:
					case CommunicationFailure.Unauthorized:
					case CommunicationFailure.ConnectionFailure:
					case CommunicationFailure.NotConnectedToInternet:
						return false;
					default:
						return true;
				}
			}
			return false;
		}

	}
}
