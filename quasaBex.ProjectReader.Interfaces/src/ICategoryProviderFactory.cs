/*
 * Builds a category provider for one machine ID and fabric-choice setting.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface ICategoryProviderFactory
    {
        ICategoryProvider CreateProvider(string machineID, bool fabricChoiceShouldBeEmpty);
    }
}
