/*
 * Fixed 'BD:100,16;' command with no reply, for returnToOriginPoint.
 */
namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommand_ReturnToOriginPoint_100_16 : CyreRaCommandNoResponseBase
{
    public CyreRaCommand_ReturnToOriginPoint_100_16()
    {
        _cmd = "BD:100,16;";
    }
}
