/*
 * Wraps one bool in a message for the CommunityToolkit messenger.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace quasaBex.App.Shared.Views.AiAssistant;

public class NavigationTriggerMessage : ValueChangedMessage<bool>
{
    /// <summary>
    /// The base class exposes the flag as Value.
    /// </summary>
    public NavigationTriggerMessage(bool value) : base(value)
    {
    }
}
