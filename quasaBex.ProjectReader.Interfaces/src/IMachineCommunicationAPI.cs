/*
 * Controls one machine: it holds the device, machine and project identifiers, loads projects and
 * sewables, changes steps and polls status. UpdateMachineStatus reports, as flags, which of the
 * two status tuples it changed. LastMachineStatus and LastGoodMachineStatus then return those
 * tuples.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IMachineCommunicationAPI
    {
		/// <summary>
		/// Only three values exist. RightProject and LearningAndConnected both equal
		/// connectedWithFabricProjectMatch (1), and OtherProject equals 2, so a comparison cannot
		/// tell aliases apart.
		/// </summary>
		public enum MachineStatus
		{
			noStatusReceived = 0,
			connectedWithFabricProjectMatch,
			connectedWithFabricProjectMismatch,
			RightProject = connectedWithFabricProjectMatch,
			OtherProject = connectedWithFabricProjectMismatch,
			LearningAndConnected = connectedWithFabricProjectMatch,
		}
		/// <summary>
		/// Bit flags: when both statuses change, the result is 0x03. MovedToNextStep and
		/// GoodMachineStatusChanged are the same 0x02 bit.
		/// </summary>
		[Flags]
		public enum UpdateMachineStatusFlags
		{
			none = 0,
			lastStatusChanged = 0x01,
			lastGoodStatusChanged = 0x02,
			None = none,
			MachineStatusChanged = lastStatusChanged,
			GoodMachineStatusChanged = lastGoodStatusChanged,
			MovedToNextStep = lastGoodStatusChanged,
		}

		void ClearSyncParameters();
		string? DeviceIdentifier { get; set; } 
		string? DeviceName { get; set; } 
		string? MachineIdentifier { get; set; } 
		string? ProjectId { get; set; } 

		Task<bool> LoadProject(string sewableIdentifier, string fabricIdentifier, int stepNumber);

		Task<bool> ChangeStep(string fabricIdentifier, int stepNumber);

		/// <summary>
		/// The tuple carries the fabric ID together with a flag limiting the update to a fabric
		/// change.
		/// </summary>
		Task<UpdateMachineStatusFlags> UpdateMachineStatus((string fabricId, bool onlyIfFabricChanged) fabricId, bool forceUpdate);
		(MachineStatus MachineStatus, int? Step, int Counter)? LastMachineStatus { get; }
		(MachineStatus MachineStatus, int? Step, int Counter)? LastGoodMachineStatus { get; }
		
		Task<bool> LoadSewable(string sewableIdentifier);
	}
}
