/*
 * Checks how MamExceptionHandler reacts to each exception kind: Azure conflicts, even wrapped in
 * an AggregateException, open the custom conflict dialog; failed deletes of virtual machines or a
 * cloud service show a titled message naming them; other AppExceptions show their user message;
 * and unhandled or unknown exceptions go to the error log sender and are tracked once. Dialogs and
 * log sending record each call into one list, so each case must produce exactly one entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Resources;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;
using MobileAzureManager.Tests.Core;
using Xunit;
using Strings = Elnono.MobileAzureManager.Core.Resources.CoreStrings;

namespace MobileAzureManager.Tests.Platform
{
    [Collection("Mvx")]
    public class MamExceptionHandlerTests
    {
        private static VirtualMachine Vm(string name) => new VirtualMachine { RoleName = name };

        [Theory]
        [InlineData("conflict")]
        [InlineData("aggregate")]
        [InlineData("oneVm")]
        [InlineData("twoVms")]
        [InlineData("oneCloudService")]
        [InlineData("timeout")]
        [InlineData("unhandled")]
        [InlineData("crash")]
        public async Task EachExceptionKind_GetsItsMessage(string kind)
        {
            CoreServices.Register();
            var shown = new List<string>();
            var dialogs = Fake.Create<IMessageDialogService>(out var dialogFake);
            // Each call is recorded with a prefix naming the channel: show with title and message
            // joined by a bar, custom with the dialog key, mail with the text sent.
            dialogFake.On("ShowAsync", a => { shown.Add("show:" + string.Join("|", a)); return null; })
                .On("ShowCustomDialogAsync", a => { shown.Add("custom:" + ((CustomDialogKey)a[0]).Key); return null; });
            Mvx.RegisterSingleton(dialogs);
            Mvx.RegisterSingleton(Fake.Create<ITrackingService>(out var tracker));
            var log = Fake.Create<IErrorLogSendService>(out var logFake);
            // CanSendLog returns true so that sending is always attempted.
            logFake.On("CanSendLog", a => true).On("SendLog", a => { shown.Add("mail:" + a[0]); return null; });

            var timeout = new CommunicationException(CommunicationFailure.Timeout);
            var unhandled = new UnhandledException();
            // For several VMs the plural message is followed by each role name and a newline; a
            // single VM or cloud service is formatted into the singular text instead.
            var (exception, expected, tracked) = kind switch
            {
                "conflict" => ((Exception)new CommunicationException(CommunicationFailure.Conflict), "custom:AzureConflict", 0),
                "aggregate" => (new AggregateException(new CommunicationException(CommunicationFailure.Conflict)), "custom:AzureConflict", 0),
                "oneVm" => (new VirtualMachinesDeleteFailedException(Vm("web1")), "show:" + Strings.UserMessage_DeleteVMFailure_Title + "|" + string.Format(Strings.UserMessage_DeleteVMFailure_Message_Singular, "web1"), 0),
                "twoVms" => (new VirtualMachinesDeleteFailedException(Vm("web1"), Vm("web2")), "show:" + Strings.UserMessage_DeleteVMFailure_Title + "|" + Strings.UserMessage_DeleteVMFailure_Message_Plural + "web1" + Environment.NewLine + "web2" + Environment.NewLine, 0),
                "oneCloudService" => (new CloudServiceDeleteFailedException(new CloudService("s1") { Name = "webfarm" }), "show:" + Strings.UserMessage_DeleteCloudServiceFailure_Title + "|" + string.Format(Strings.UserMessage_DeleteCloudServiceFailure_Message_Singular, "webfarm"), 0),
                "timeout" => (timeout, "show:" + timeout.UserMessage, 0),
                "unhandled" => (unhandled, "mail:" + unhandled.UserMessage, 1),
                _ => (new InvalidOperationException("bug"), "mail:" + CoreErrorMessages.UnknownError, 1),
            };

            // The tracking service is not passed in; it is only registered in Mvx.
            await new MamExceptionHandler(log, dialogs).HandleCommonExceptionsAsync(exception);

            Assert.Equal(new[] { expected }, shown);
            // Only the unhandled and unknown cases count one TrackException call.
            Assert.Equal(tracked, tracker.Count("TrackException"));
        }
    }
}
