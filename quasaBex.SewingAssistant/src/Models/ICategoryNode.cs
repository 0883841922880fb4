/*
 * Describes a read-only category node tied to a learning ID and a machine, with a step number and
 * filtered projects.
 */
using System.Collections.Generic;


namespace quasaBex.SewingAssistant.Models
{
    public interface ICategoryNode
    {
        string LearningID { get; }
        string Name { get; }
        string MachineID { get; }
        bool ContainsProjects { get; }
        int StepNumber { get; }
        int FilteredProjectCount { get; }

        IEnumerable<IProject> FilteredProjects { get; }
    }
}
