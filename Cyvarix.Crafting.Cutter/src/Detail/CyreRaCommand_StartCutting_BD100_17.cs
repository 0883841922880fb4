/*
 * Fixed 'BD:100,17;' command with no reply, for startCutting_bd100_17.
 */
namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommand_StartCutting_BD100_17 : CyreRaCommandNoResponseBase
{
    public CyreRaCommand_StartCutting_BD100_17()
    {
        _cmd = "BD:100,17;";
    }
}
