/*
 * Imports publish-settings XML: it reads the management certificate and the subscriptions,
 * installs each certificate in the certificate store under a key derived from its text, and
 * records subscription ids, names and certificate keys in local storage. An import starts either
 * from a messenger notification carrying the XML, which the constructor subscribes to, or from a
 * user-confirmed prompt that navigates to the add-subscription view. Text containing
 * SchemaVersion="2.0" is deserialized with XmlSerializer, and other text is walked with
 * XmlDocument. Both paths end in InstallCertAsync, which asks before replacing a known
 * subscription. Removal deletes a subscription's records, deletes its certificate once no
 * subscription maps to it, and announces the change on the messenger.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.ViewModels;

#endregion

namespace Elnono.MobileAzureManager
{
    public class PublishSettingsService : IPublishSettingsService
    {
        /// <summary>
        /// Shows the replace-or-keep prompt in DoesUserWantToReplacedExistingCertificate; the first
        /// import prompt goes through Dalveno.MessageDialog instead.
        /// </summary>
        private readonly IMessageDialogService _messageService;

        #region Services

        protected readonly ICertificateManager CertificateManager;
        protected readonly ILocalStorageProvider LocalStorage;
        protected readonly IMvxMessenger MvxMessenger;

        #endregion

        #region MvxMessage's

        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lasts only while its token
        /// is referenced; dropping the reference would stop imports triggered by the message.
        /// </summary>
        protected MvxSubscriptionToken OpenedWithNewCertificateToken;

        #endregion

        #region Constructor

        public PublishSettingsService(IMessageDialogService messageService, ILocalStorageProvider localStorage,
            ICertificateManager certificateManager, IMvxMessenger mvxMessenger)
        {
            _messageService = messageService;
            LocalStorage = localStorage;
            CertificateManager = certificateManager;
            MvxMessenger = mvxMessenger;

            // Subscribing during construction lets the service react to the message from the
            // moment it exists, before any other member is called.
            InitializeMvxMessageToken();
        }

        #endregion

        protected void InitializeMvxMessageToken()
        {
            // The handler is an async lambda that the messenger does not await, so publishing the
            // message does not wait for the import to finish.
            OpenedWithNewCertificateToken = MvxMessenger.Subscribe<OpenedWithNewCertificateMessage>(async m =>
            {
                Dalveno.Logger.LogVerbose("PublishSettingsService: Mvxmessage OpenedWithNewCertificateMessage triggered!");
                await OpenedWithNewCertificate(m);
            });
        }

        protected virtual async Task OpenedWithNewCertificate(OpenedWithNewCertificateMessage message)
        {
            // message.Content is the raw publish-settings XML; null content makes
            // ImportNewPublishSettingsAsync throw inside the InvokeSafe call.
            await Invoker.InvokeSafe(async () => await ImportNewPublishSettingsAsync(message.Content));
        }

        public virtual async Task StartNewCertificateImportProcedure()
        {
            Dalveno.Logger.LogVerbose("PublishSettingsService: StartNewCertificateImportProcedure!");
            await Invoker.InvokeSafe(AddNewPublishSettingsAsync);
        }

        protected async Task AddNewPublishSettingsAsync()
        {
            var title = CoreStrings.UserMessage_ImportSubscription_Title;
            var message = CoreStrings.UserMessage_ImportSubscription_Message;
            var okText = CoreStrings.Global_Ok;
            var cancelText = CoreStrings.Global_Cancel;
            await
                Dalveno.MessageDialog.ShowConfirmDialogAsync(title, message, okText, cancelText,
                    async confirmation =>
                    {
                        // Declining leaves everything unchanged; only a confirmation goes on to
                        // navigation.
                        if (confirmation)
                            await StartPublishSettingsImportAsync();
                    });
        }

        public async Task StartPublishSettingsImportAsync()
        {
            Dalveno.Logger.LogVerbose("PublishSettingsService: StartPublishSettingsImportAsync");
            // The dispatcher is resolved from the MvvmCross container on each call rather than
            // injected, and the view model is requested with no parameters.
            var mvxViewDispatcher = Mvx.Resolve<IMvxViewDispatcher>();
            mvxViewDispatcher.ShowViewModel(new MvxViewModelRequest(typeof (AddSubscriptionViewModel), null, null, null));
        }

        protected virtual async Task ImportNewPublishSettingsAsync(string xmlContent)
        {
            Dalveno.Logger.LogVerbose("WinRTPublishSettingsService: ImportNewPublishSettingsAsync");
            if (xmlContent == null)
            {
                Dalveno.Logger.LogError("PublishSettingsService: ImportNewPublishSettingsAsync - xmlContent was null!");
                throw new UnhandledException();
            }

            // Schema-two files carry a certificate per subscription; other files are parsed with
            // one certificate for the whole profile. A false result from the schema-one path
            // returns before the imported message is published.
            if (IsSchemaTwo(xmlContent))
                await InstallSchemaTwoPublishSettingsAsync(xmlContent);
            else if (!await TryInstallSchemaOnePublishSettingsAsync(xmlContent))
                return;

            // Published once per file, after every subscription has been handled, including ones
            // the user chose to keep.
            MvxMessenger.Publish(new NewCertificateImportedMessage(this));
        }

        private async Task<bool> TryInstallSchemaOnePublishSettingsAsync(string xmlContent)
        {
            string certKey;
            XmlNodeList subscriptionNodeList;
            string pfx;
            if (!TryGetSubscriptionDataFromXmlContent(xmlContent, out certKey, out subscriptionNodeList, out pfx))
                return false;

            for (var i = 0; i < subscriptionNodeList.Count; i++)
            {
                // Every subscription installs the certificate under the same certKey (and may
                // trigger the replace prompt), so each one is checked for an existing id.
                await ImportSubscriptionFromXmlNodes(subscriptionNodeList[i], true, certKey, pfx);
            }

            return true;
        }

        private async Task InstallSchemaTwoPublishSettingsAsync(string xmlContent)
        {
            PublishData publishData;

            // Deserialize throws if the text does not map to PublishData, so nothing is installed
            // and the exception reaches the caller.
            using (var stringReader = new StringReader(xmlContent))
            {
                var xmlSerializer = new XmlSerializer(typeof(PublishData));
                publishData = (PublishData)xmlSerializer.Deserialize(stringReader);
            }

            for (var i = 0; i < publishData.PublishProfile.Subscriptions.Length; i++)
            {
                var subscription = publishData.PublishProfile.Subscriptions[i];
                // Each subscription's own certificate text is hashed, so subscriptions here get
                // separate keys unless their certificates are identical.
                var certKey = GetMamCertKey(subscription.ManagementCertificate);
                await InstallCertAsync(certKey, subscription.ManagementCertificate, subscription.Id, subscription.Name);
            }
        }

        private static bool IsSchemaTwo(string xmlContent)
        {
            // This is a plain substring test: SchemaVersion='2.0' with single quotes, or with
            // spaces around the equals sign, does not match and goes down the schema-one path.
            return xmlContent.Contains(@"SchemaVersion=""2.0""");
        }

        protected static bool TryGetSubscriptionDataFromXmlContent(string xmlContent, out string certKey,
            out XmlNodeList subscriptionNodeList, out string pfx)
        {
            var doc = new XmlDocument();
            // The resolver is set to null before loading so the document cannot fetch external
            // resources, such as a DTD it references.
            doc.XmlResolver = null;
            doc.LoadXml(xmlContent);

            // The path is absolute: the root must be PublishData with a PublishProfile child,
            // otherwise the import stops with an exception.
            var publishProfileNode = doc.SelectSingleNode("/PublishData/PublishProfile");
            if (publishProfileNode == null)
            {
                Dalveno.Logger.LogError(
                    "PublishSettingsService: ImportSubscriptionFromXmlNodes - Node /PublishData/PublishProfile not found -> import failed");
                throw new UnhandledException();
            }

            var pfxNode = publishProfileNode.Attributes.GetNamedItem("ManagementCertificate");
            // For SchemaVer="2.0" has the pfx in the subscription node
            if (pfxNode == null)
            {
                // Only the first Subscription element is read here, so its certificate becomes the
                // single key for every subscription in the list.
                var subscriptionNode = doc.SelectSingleNode("/PublishData/PublishProfile/Subscription");
                pfxNode = subscriptionNode?.Attributes.GetNamedItem("ManagementCertificate");
                if (pfxNode == null)
                {
                    Dalveno.Logger.LogError(
                        "PublishSettingsService: ImportSubscriptionFromXmlNodes - pfxNode was null! Could not import certificate!");
                    throw new UnhandledException();
                }
            }

            pfx = pfxNode.InnerText;
            certKey = GetMamCertKey(pfx);
            // The list holds the direct Subscription children of PublishProfile. When the
            // certificate sits on the profile the list may be empty, and the caller then installs
            // nothing.
            subscriptionNodeList = publishProfileNode.SelectNodes("Subscription");
            return true;
        }

        /// <summary>
        /// BitConverter reads the first four hash bytes in machine byte order. On a little-endian
        /// machine, bytes 01 00 00 00 give "MAMCERT_1", and bytes FB FF FF FF give the negative key
        /// "MAMCERT_-5".
        /// </summary>
        private static string GetMamCertKey(string pfx)
        {
            // The key is a number taken from the SHA-256 of the pfx text, so the same file gives the
            // same key in every run; two different certificates with colliding numbers would share
            // one store key.
            return "MAMCERT_" + BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(pfx)), 0);
        }

        protected async Task ImportSubscriptionFromXmlNodes(XmlNode subscriptionNodes, bool installNew, string certKey,
            string pfx)
        {
            var idNode = subscriptionNodes.Attributes.GetNamedItem("Id");
            var nameNode = subscriptionNodes.Attributes.GetNamedItem("Name");

            // A subscription without Id or Name is logged and skipped without an exception, so the
            // caller's loop continues with the remaining subscriptions.
            if (idNode == null || nameNode == null)
            {
                Dalveno.Logger.LogError(
                    "PublishSettingsService: ImportSubscriptionFromXmlNodes - Id-Node or Name-Node was null! Could not import certificate! Id-Node: {0}, Name-Node: {1}",
                    idNode, nameNode);
                return;
            }

            var subscriptionId = idNode.InnerText;
            var name = nameNode.InnerText;
            if (installNew)
            {
                await InstallCertAsync(certKey, pfx, subscriptionId, name);
            }
            else
            {
                // Without installNew only the records are written: no certificate is imported and
                // no replace prompt appears, so the records point at whatever is already stored
                // under certKey.
                LocalStorage.SaveCertificateKeyForSubscription(subscriptionId, certKey);
                LocalStorage.AddSubscriptionId(subscriptionId, name);
            }
        }

        protected async Task<string> InstallCertAsync(string certKey, string certificateString, string subscriptionId,
            string subscriptionName)
        {
            // A known subscription id triggers the prompt. Agreeing removes the old records and
            // certificate first, so the import below starts fresh for this id.
            if (await IsCertAlreadyInstaller(subscriptionId))
            {
                var didUserWantToReplaceSubscription = await DoesUserWantToReplacedExistingCertificate(subscriptionId);
                if (!didUserWantToReplaceSubscription)
                {
                    Dalveno.Logger.LogVerbose("Subscription '{0}' not added because it was added previously!",
                        subscriptionId.ToPrivateData());
                    // An empty string marks a subscription the user kept; a successful install
                    // returns the id.
                    return string.Empty;
                }
            }

            // The certificate is imported before the records are written, so an import that throws
            // leaves local storage unchanged.
            await CertificateManager.ImportCertFromPfxToStoreAsync(certificateString, certKey);
            LocalStorage.SaveCertificateKeyForSubscription(subscriptionId, certKey);
            LocalStorage.AddSubscriptionId(subscriptionId, subscriptionName);

            Dalveno.Logger.LogVerbose("Subscription '{0}' added!", subscriptionId.ToPrivateData());
            return subscriptionId;
        }

        private async Task<bool> DoesUserWantToReplacedExistingCertificate(string subscriptionId)
        {
            var message = string.Format(CoreStrings.UserMessage_PublishSettingsCertificateAlreadyInstalled_Titel,
                subscriptionId);
            var commandMessage = string.Format(CoreStrings.UserMessage_PublishSettingsCertificateAlreadyInstalled_Message,
                subscriptionId);
            var commandYesText =
                string.Format(CoreStrings.UserMessage_PublishSettingsCertificateAlreadyInstalled_Command_Yes,
                    subscriptionId);
            var commandNoText =
                string.Format(CoreStrings.UserMessage_PublishSettingsCertificateAlreadyInstalled_Command_No,
                    subscriptionId);

            // Stays false unless the callback runs, the user agrees and removal reports success;
            // declining or a failed removal keeps the existing subscription.
            var didUserWantToReplaceSubscription = false;

            async Task Callback(bool replaceIt)
            {
                if (!replaceIt)
                    return;

                var wasRemoved = await RemovePublishSettingsAsync(subscriptionId);
                if (wasRemoved)
                {
                    didUserWantToReplaceSubscription = true;
                    Dalveno.Logger.LogVerbose(
                        "Subscription '{0}' was temporarly removed because the user wants to replace it!",
                        subscriptionId.ToPrivateData());
                }
            }

            // The flag is read once this task completes, so it reflects the callback only if the
            // dialog has run it by then.
            await
                _messageService.ShowConfirmDialogAsync(message, commandMessage, commandYesText, commandNoText, Callback);

            return didUserWantToReplaceSubscription;
        }

        private Task<bool> IsCertAlreadyInstaller(string subscriptionId)
        {
            var subscriptionIds = LocalStorage.GetSubscriptionIds();
            // The ids are read synchronously and wrapped in an already finished task.
            return Task.FromResult(subscriptionIds.Contains(subscriptionId));
        }

        private bool IsSubscriptionAmountLimitReached()
        {
            var subscriptionIds = LocalStorage.GetSubscriptionIds();
            // A null list counts as no subscriptions; a single stored subscription is already
            // enough to return true.
            return subscriptionIds != null && subscriptionIds.Length >= 1;
        }

        public virtual async Task<bool> RemovePublishSettingsAsync(string subscriptionId)
        {
            // Installs store the certificate under the derived MAMCERT_ key, shared by all subscriptions of one file (the
            // subscription id is the key of older installs): it goes with the last subscription that uses it.
            var certKey = LocalStorage.LoadCertificateKeyForSubscription(subscriptionId);
            // The key was read above, before its record is deleted, because reading it afterwards
            // would lose the link to the shared certificate. This call removes a certificate
            // stored under the subscription id itself.
            await CertificateManager.RemoveCertFromStoreAsync(subscriptionId);
            LocalStorage.RemoveSubscriptionId(subscriptionId);
            LocalStorage.RemoveSubscriptionAdmin(subscriptionId);
            LocalStorage.RemoveCertificateKeyForSubscription(subscriptionId);
            // Runs after the removals, so the removed id no longer counts. If subscriptions A and
            // B share MAMCERT_x, removing A keeps the certificate for B, and removing B then
            // deletes it.
            if (!string.IsNullOrEmpty(certKey) && LocalStorage.GetSubscriptionIds().All(id => LocalStorage.LoadCertificateKeyForSubscription(id) != certKey))
                await CertificateManager.RemoveCertFromStoreAsync(certKey);
            // Listeners are notified on every call, and the method returns true whenever it
            // completes without throwing.
            MvxMessenger.Publish(new CertificateGotRemovedMessage(this));
            return true;
        }
    }
}
