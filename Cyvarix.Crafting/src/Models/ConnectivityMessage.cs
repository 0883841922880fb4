/*
 * Carries one settable flag saying whether connectivity is currently available.
 */
namespace Cyvarix.Crafting.Models;

public class ConnectivityMessage
{
    public bool IsConnected { get; set; }
}
