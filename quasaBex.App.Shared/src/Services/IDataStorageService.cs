/*
 * Declares string storage keyed by name, with one setter and one getter.
 */
namespace quasaBex.App.Shared.Services
{
    public interface IDataStorageService
    {
        void SetData(string key, string plainText);

        string GetData(string key);
    }
}
