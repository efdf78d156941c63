namespace Elnono.MobileAzureManager.Core.Messages
{
    using System.Collections.Generic;
    using Models;

    /// <summary>
    /// Message will appear wenn a virtual machine got removed.
    /// </summary>
    public class VirtualMachineRemovedMessage : ItemMessage<VirtualMachine>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="virtualMachine">The virtual machine.</param>
        public VirtualMachineRemovedMessage(object sender, VirtualMachine virtualMachine)
            : base(sender, new[] { virtualMachine })
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="virtualMachines">The virtual machines.</param>
        public VirtualMachineRemovedMessage(object sender, IList<VirtualMachine> virtualMachines)
            : base(sender, virtualMachines)
        { 
        }
    }
}
