/*
 * A project file in the vault, with ID, name, optional image and modification time.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IVaultProjectFile
    {
        string ID {get;}
        string Name {get;}
        object? Image {get;}
        DateTime LastModified {get;}
    }
}
