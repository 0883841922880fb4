/*
 * Describes a project abstract, with optional on-demand loaders for its icon and presentable
 * image.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IAbstract
    {
        string AbstractText { get; }
        Func<Task<byte[]>>? ImageIcon { get; }
        Func<Task<byte[]>>? ImagePresentable { get; }
    }
}
