/*
 * Describes one project: its ID, localized name and abstract, and the fabrics it allows.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IProject
    {
        string ProjectID { get; }
        string GetName(string twoCharLanguageCode);
        /// <summary>
        /// The flag chooses between the abstract's inner XML and its inner text.
        /// </summary>
        string GetAbstract(string twoCharLanguageCode, bool returnInnerXmlNotInnerText);
        IEnumerable<string> AllowedFabrics { get; }
    }
}
