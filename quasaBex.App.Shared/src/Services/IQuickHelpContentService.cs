/*
 * Contract for fetching help HTML by id, given fallback content and the current module.
 */
using quasaBex.App.Shared.Enums;

using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services;

public interface IQuickHelpContentService
{
    Task<string> GetHelpIdContent(string helpId, string fallbackWebviewContent, ModuleTypes CurrentProject);
}
