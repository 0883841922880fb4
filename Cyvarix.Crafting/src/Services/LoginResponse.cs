/*
 * Holds a session token and its expiry in seconds, both typed as strings.
 */
namespace Cyvarix.Crafting.Services
{
    public class LoginResponse
    {
        public string expires_after_in_seconds { get; set; }
        public string session_token { get; set; }
    }
}
