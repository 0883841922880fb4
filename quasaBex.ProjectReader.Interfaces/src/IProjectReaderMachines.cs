/*
 * Lists the machines for an ID and the known pairs of machine code and ID, and tells whether
 * fabric choice should be empty for a machine.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IProjectReaderMachines
    {
        Task<List<IProjectReaderMachine>> GetProjectReaderMachines(string machineID);
        IEnumerable<(string code, string id)> GetMachineCodeIDPairs();
        bool FabricChoiceShouldBeEmptyForMachine(string machineID);
    }
}
