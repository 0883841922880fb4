/*
 * Gives the session token from IApi to callers of IGetQuasaBexToken, and returns null if reading
 * it throws.
 */
using EmbroideryApp.Services;
using quasaBex.ProjectReader.Interfaces;

namespace quaviZo.Services
{
    class GetQuasaBexToken : IGetQuasaBexToken
    {
        private readonly IApi _api;

        public GetQuasaBexToken(IApi api)
        {
            _api = api;
        }

        string? IGetQuasaBexToken.GetQuasaBexTokenOrNull()
        {
            try
            {
                // Any exception from the SessionToken getter is caught, so callers get null and
                // never the error.
                return _api.SessionToken;
            }
            catch
            {
                return null;
            }
        }
    }
}
