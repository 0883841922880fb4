namespace quasaBex.ProjectReader.Interfaces
{
    /// <summary>
    /// Turns a project's list of materials and its steps into HTML for the reader.
    /// </summary>
    public interface IHtmlConverter
    {
        string ListMaterialToHtml(IEnumerable<string> listOfMaterials, string heading, string projectID);
        string StepPageContentToHtml(IStepInformation step);
    }
}
