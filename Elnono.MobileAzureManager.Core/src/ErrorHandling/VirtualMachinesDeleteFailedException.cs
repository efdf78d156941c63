/*
 * Error raised when deleting virtual machines fails, carrying the machines involved; GetFailure
 * returns null.
 */
using System.Collections.Generic;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.ErrorHandling
{
    public class VirtualMachinesDeleteFailedException : AppException
    {
        public IList<VirtualMachine> VirtualMachines { get; private set; }

        /// <summary>
        /// The params array becomes the list directly, so the list is fixed-size and Add or Remove
        /// on VirtualMachines throws.
        /// </summary>
        public VirtualMachinesDeleteFailedException(string customMessage = null, params VirtualMachine[] virtualMachines)
            :base(customMessage)
        {
            VirtualMachines = virtualMachines;
        }

        /// <summary>
        /// Chosen when only machines are passed; it gives the base a null message.
        /// </summary>
        public VirtualMachinesDeleteFailedException(params VirtualMachine[] virtualMachines)
            :base (null)
        {
            VirtualMachines = virtualMachines;
        }

        public override string GetFailure()
        {
            return null;
        }
    }
}
