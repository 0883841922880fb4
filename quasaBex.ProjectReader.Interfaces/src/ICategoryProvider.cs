/*
 * Browses categories and projects, with localized names and bodies per two-letter language code,
 * and lists every allowed fabric and every project.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface ICategoryProvider
    {
        /// <summary>
        /// When no ID is given, both lookups start from the same default category ID.
        /// </summary>
        IEnumerable<ICategoryNode> SubcategoriesForCategory(string categoryID = "68002308");
        ICategoryNode? LookupCategory(string categoryID = "68002308");
        string NameOfCategory(string categoryID, string twoCharLanguageCode);
        string BodyOfCategory(string categoryID, string twoCharLanguageCode);
        IEnumerable<string> GetAllAllowedFabrics();
        IEnumerable<string> GetAllProjects();
    }
}
