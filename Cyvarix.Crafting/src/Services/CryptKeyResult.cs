/*
 * Carries either a fetched key (id, base64 password, expiry text and a cache flag) or an error
 * code, and FromError builds the error-only form. CryptError starts at 1, so no named value equals
 * zero.
 */
namespace Cyvarix.Crafting.Services
{
    public class CryptKeyResult
    {
        public enum CryptError
        {
            couldntConnect = 1,
            unauthorized,
            notInSubscription,
            otherServerProblem
        }

        public CryptError? Error { get; set; }
        public string? KeyId { get; set; }
        public string? KeyPasswordBase64 { get; set; }
        public string? TimeExpires { get; set; }
        public bool ResultIsFromCache { get; set; }

        public static CryptKeyResult FromError(CryptError error)
        {
            return new CryptKeyResult()
            {
                Error = error
            };
        }
    }
}
