/*
 * Keeps the list of known crafting machines. Callers can add or merge a machine, which returns an
 * item, and can also replace or delete a machine or choose the default one. OnMachinesListChanged
 * announces changes to the list. CollectMachineInfo queries one machine and returns a status with
 * details keyed by CraftingMachinesInfoType.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface ICraftingMachinesService
{
    IEnumerable<CraftingMachinesItem> Machines { get; }
    
    CraftingMachinesItem AddOrMergeMachine(CraftingMachinesItem machine);
    
    void ReplaceMachine(CraftingMachinesItem machine);
    
    void DeleteMachine(CraftingMachinesItem machine);
    
    void SetDefaultMachine(CraftingMachinesItem machine);

    event EventHandler OnMachinesListChanged;

    Task<(CraftingMachinesInfoStatus status ,Dictionary<CraftingMachinesInfoType, string> messages)> CollectMachineInfo(
        CraftingMachinesItem item);
}
