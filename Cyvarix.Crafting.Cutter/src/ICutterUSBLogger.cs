/*
 * Single async call that turns on logging at an integer level.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Cutter;
public interface ICutterUSBLogger
{
    Task EnableLogging(int logLevel);
}
