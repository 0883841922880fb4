/*
 * Result of a library DRM request, with unknown as the default zero value.
 */
namespace Cyvarix.Crafting.Services;

public enum GetLibraryDRMResult
{
    unknown,
    success,
    forbidden
}
