/*
 * Outcome reported by the path-based and text-based SaveFile overloads of IAppFileService.
 */
namespace Cyvarix.Crafting.Services;

public enum FileSaveStatus
{
    Success,
    Failed,
    OperationCancelled,
    FileDoesNotExsist
}
