/*
 * Async entry point that builds a CyreRaCommandFactory over a connection.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Cutter;
public interface ICyreRaCommandFactoryFactory
{
    Task<CyreRaCommandFactory> CreateFactory(ICutterConnection connection);
}
