/*
 * Holds one current project read from a stream. Once SetCurrentProjectID is called, the other
 * members answer for that project: abstract, allowed fabrics, materials, steps, sewables, named
 * stream items and category icons. ClearProject drops it.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IProjectInformationProvider
    {
        string ProjectID { get; }
        void ClearProject();
        string? TwoCharLanguageCode {get;set;}
        /// <summary>
        /// keepStreamOpen defaults to false, so a call that leaves it out passes false.
        /// </summary>
        void SetCurrentProjectID(string projectID, System.IO.Stream stream, bool keepStreamOpen = false);
        IAbstract? GetAbstract(string? fabricOrNull);
        IEnumerable<string> ListOfAllowedFabrics { get; }
        (IEnumerable<string> list_mat, byte[]? img_bytes)? ListMaterials { get; }
        /// <summary>
        /// Returns a window of up to count steps from startIndex, or null.
        /// </summary>
        IEnumerable<IStepInformation>? GetSteps(int startIndex, int count, string? fabricOrNull);
        IEnumerable<ISewable> GetAllSewables(string fabric);
        byte[]? GetStreamNamedItem(string name);
        string? IconForCategoryIDOrNull(string categoryID, string categoryNameHint);
        bool IsCategoryRequiringFabricChoice(string categoryID, string categoryNameHint);
    }
}
