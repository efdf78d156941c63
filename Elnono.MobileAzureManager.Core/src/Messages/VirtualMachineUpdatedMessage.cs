namespace Elnono.MobileAzureManager.Core.Messages
{
    using System.Collections.Generic;
    using Models;

    /// <summary>
    /// Message will appear wenn one or more virtual machines got updated.
    /// </summary>
    public class VirtualMachineUpdatedMessage : ItemMessage<VirtualMachine>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="virtualMachines">The updated <see cref="VirtualMachine"/>.</param>
        public VirtualMachineUpdatedMessage(object sender, IList<VirtualMachine> virtualMachines)
            : base(sender, virtualMachines)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="virtualMachine">The updated <see cref="VirtualMachine"/>.</param>
        public VirtualMachineUpdatedMessage(object sender, VirtualMachine virtualMachine)
            : base(sender, new[] { virtualMachine })
        {
        }
    }
}
