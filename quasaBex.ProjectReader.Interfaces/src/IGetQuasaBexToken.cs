/*
 * Supplies a token string, or null when none is available.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IGetQuasaBexToken
    {
        string? GetQuasaBexTokenOrNull();
    }
}
