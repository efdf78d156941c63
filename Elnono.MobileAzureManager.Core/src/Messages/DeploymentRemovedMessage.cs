namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Models;

    /// <summary>
    /// Message will appear wenn your deployment got removed.
    /// </summary>
    public class DeploymentRemovedMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="deployment">The deployment.</param>
        public DeploymentRemovedMessage(object sender, Deployment deployment)
            : base(sender)
        {
            // Subscribers receive the same Deployment instance the sender holds, not a copy.
            Deployment = deployment;
        }

        /// <summary>
        /// Contains the removed deployment.
        /// </summary>
        public Deployment Deployment { get; private set; }
    }
}
