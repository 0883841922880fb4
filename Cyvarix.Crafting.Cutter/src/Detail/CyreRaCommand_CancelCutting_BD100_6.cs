/*
 * Fixed 'BD:100,6;' command with no reply, created for cancelCutting_bd100_6.
 */
namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommand_CancelCutting_BD100_6 : CyreRaCommandNoResponseBase
{
    public CyreRaCommand_CancelCutting_BD100_6()
    {
        _cmd = "BD:100,6;";
    }
}
