/*
 * Lets the user e-mail the current day's log file. CanSendLog and SendLog both find the file from
 * today's date in the personal folder. SendLog returns quietly when the file is missing; otherwise
 * it shows a confirmation dialog whose text joins the user's message with a fixed prompt. If the
 * user agrees, the file is attached through the CachedFileProvider authority to a send intent, and
 * the user picks a mail app from a chooser.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Droid.Provider;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Java.IO;
using Environment = System.Environment;
using File = Java.IO.File;
using FrameworkStrings = Elnono.AppFactory.Framework.Core.Resources.CoreStrings;
using Uri = Android.Net.Uri;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
	/// <summary>
	/// Service for sending log files to remote hosts
	/// </summary>
	public class DroidErrorLogSendService : IErrorLogSendService
	{
		/// <inheritdoc />
		public Task<bool> CanSendLog()
		{
			File logFile = DroidErrorLogSendService.GetlogFile();
			return Task.FromResult(logFile.Exists());
		}

		/// <inheritdoc />
		public async Task SendLog(string userMessage)
		{
			File logFile = GetlogFile();
			if (!logFile.Exists())
			{
				return;
			}

			await ShowEmailDialog(userMessage, logFile);
		}

		static async Task ShowEmailDialog(string userMessage, File logFile)
		{
			string message = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Message;
			// For example, a userMessage of "Crash at login" gives "Crash at login", two line
			// breaks, then the prompt. A null or empty userMessage gives only the prompt.
			string mail = string.Format("{0}{1}{1}{2}", userMessage ?? string.Empty, string.IsNullOrEmpty(userMessage) ? string.Empty : Environment.NewLine, message);
			string title = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Title;
			string commandYes = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Command_Yes;
			string commandNo = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Command_No;

			// The callback receives the user's answer and sends the log only when the user agrees.
			await Dalveno.MessageDialog.ShowConfirmDialogAsync(title, mail, commandYes, commandNo, async userAgrees => await SendLogIfUserAgrees(userAgrees, logFile));
		}

		static Task SendLogIfUserAgrees(System.Boolean userAgrees, File logFile)
		{
			if (!userAgrees)
			{
				// When the user declines, a completed task is returned and the file is left as it
				// is.
				return Task.FromResult<Task>(null);
			}

			// Makes the file readable by everyone, not only its owner, before it is offered to
			// another app.
			logFile.SetReadable(true, false);

			var intent = new Intent(Intent.ActionSend);
			intent.SetType("message/rfc822");

			string elnonoOperationEmailAddress = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Label_MailAdress;
			intent.PutExtra(Intent.ExtraEmail, new[] { elnonoOperationEmailAddress });

			string subject = CoreStrings.UserMessage_UnexpextedErrorMailAdress_Label_Subject;
			intent.PutExtra(Intent.ExtraSubject, subject);
			// The attachment URI is built from the provider authority and the file name only; the
			// folder path is not part of it.
			intent.PutExtra(Intent.ExtraStream, Uri.Parse("content://" + CachedFileProvider.Authority + "/" + logFile.Name));

			string chooserTitle = CoreStrings.UserMessage_UnexpextedErrorMailAdress_MailClientChooser_Title;
			var chooserIntent = Intent.CreateChooser(intent, chooserTitle);
			// NewTask is needed because the chooser is started from the application context rather
			// than from an activity.
			chooserIntent.AddFlags(ActivityFlags.NewTask);
			try
			{
				Application.Context.StartActivity(chooserIntent);
			}
			catch (ActivityNotFoundException e)
			{
				// When no app handles the send intent, the user is told the device does not
				// support this function, and the exception is logged.
				Dalveno.MessageDialog.ShowAsync(FrameworkStrings.UserMessage_DeviceNotSupportFunction_Title, FrameworkStrings.UserMessage_DeviceNotSupportFunction_Message);
				Dalveno.Logger.LogError(e, "SendLogIfUserAgrees()");
			}

			return Task.FromResult<Task>(null);
		}

		static string LogFileName
		{
			get
			{
				// The name comes from the local date at the moment it is read, as year_month_day
				// followed by _Default.log, so after midnight a different file is looked up.
				return string.Format("{0:yyyy_MM_dd}_Default.log", DateTime.Now);
			}
		}

		static File GetlogFile()
		{
			// CanSendLog and SendLog each call this separately, so each one builds the path from
			// the date at the time of its own call.
			string baseFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			var logFile = new File(baseFolder, LogFileName);
			return logFile;
		}
	}
}
