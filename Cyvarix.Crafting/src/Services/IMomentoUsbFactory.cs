using System.Threading.Tasks;
using Cyvarix.Crafting.Cutter;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Platform-specific factory for creating Momento USB cutter connections.
/// UWP: creates a MomentoUsbCutter via USB.
/// Other platforms return NotSupportedException-throwing stubs (future: WiFi).
/// </summary>
public interface IMomentoUsbFactory
{
    /// <summary>
    /// Opens the USB device, connects, and optionally initializes the cutter motors.
    /// Throws on failure.
    /// </summary>
    Task<ICutterConnection> CreateConnection();

    /// <summary>
    /// Returns true if a Momento USB machine is currently present and USB is available.
    /// Used to show/hide UI sections without triggering a full connection attempt.
    /// Only UWP returns a real value; other platforms return false.
    /// </summary>
    Task<bool> IsAvailable();
}
