/*
 * Identifies a machine by ID and nickname, with a settable client ID.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IProjectReaderMachine
    {
        string ID { get; }
        string Nickname { get; }
        string ClientID { get; set; }
    }
}
