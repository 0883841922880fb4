namespace quasaBex.App.Shared.Services;

public class AiRequest
{
    public string Query { get; set; }
    public string MachineId { get; set; }
}

public class AiResponse
{
    public string Response { get; set; }
    public string interaction_id { get; set; }
}

/// <summary>
/// The assistant chat server: answers a question and records feedback on an answer (the reply
/// is JSON with a "message").
/// </summary>
public interface IAiApiService
{
    Task<AiResponse> GetAiResponseAsync(AiRequest request, string sessionToken);
    Task<string> SendFeedbackAsync(string interactionId, string feedbackType, string sessionToken);
}
