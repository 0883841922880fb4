/*
 * Exposes the injected API's session token, returning null instead of propagating any exception
 * raised while reading it.
 */
using Cyvarix.Crafting.Services;
using quasaBex.ProjectReader.Interfaces;

namespace quaviZo.Services;

class GetQuasaBexToken : IGetQuasaBexToken
{
    private readonly IApi _api;

    public GetQuasaBexToken(IApi api)
    {
        _api = api;
    }

    string IGetQuasaBexToken.GetQuasaBexTokenOrNull()
    {
        try
        {
            return _api.SessionToken;
        }
        catch
        {
            return null;
        }
    }
}
