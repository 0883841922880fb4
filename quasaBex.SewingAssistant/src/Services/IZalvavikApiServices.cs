/*
 * Declares one asynchronous call that sends a support request and returns a bool.
 */
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services;

public interface IZalvavikApiServices
{
    Task<bool> SendSupportRequestAsync(SupportRequest supportRequest);
}
