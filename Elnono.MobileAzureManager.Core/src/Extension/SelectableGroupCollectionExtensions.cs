/*
 * Adds and removes virtual machines in one group of a selectable grouped collection. Added
 * machines are appended in ascending host-name order after whatever the group already holds, while
 * removals match machines by UniqueKey.
 */
namespace Elnono.MobileAzureManager.Core.Extension
{
    using System.Collections.Generic;
    using System.Linq;
    using AppFactory.Framework.Mvvm;
    using Elnono.MobileAzureManager.Core.Models;

    public static class SelectableGroupCollectionExtensions
    {
        public static void AddToGroup(this SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup, IEnumerable<VirtualMachine> addedMachines)
        {
            if (addedMachines == null)
            {
                return;
            }

            // A null batch is ignored above, and an empty one adds nothing. For example, hosts
            // "web2" and "db1" are appended as "db1", then "web2".
            var unsortedCollection = addedMachines.OrderBy(vm => vm.HostName);

            foreach (VirtualMachine machine in unsortedCollection)
            {
                affectedGroup.Add(machine);
            }
        }

        public static void RemoveFromGroup(this SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup, IEnumerable<VirtualMachine> removed)
        {
            foreach (VirtualMachine machine in removed)
            {
                VirtualMachine machine1 = machine;
                // Matching by UniqueKey rather than by reference lets a cloned machine remove its
                // original from the group. Only the first match for each machine is removed, and
                // machines not in the group are skipped.
                VirtualMachine modelInGroup = affectedGroup.FirstOrDefault(m => m.UniqueKey == machine1.UniqueKey);

                if (modelInGroup != null)
                {
                    affectedGroup.Remove(modelInGroup);
                }
            }
        }
    }
}
