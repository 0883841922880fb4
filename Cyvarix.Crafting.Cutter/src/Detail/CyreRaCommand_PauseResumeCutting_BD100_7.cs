/*
 * Fixed 'BD:100,7;' command with no reply, created for pauseResumeCutting_bd100_7.
 */
namespace Cyvarix.Crafting.Cutter.Detail
{
    public class CyreRaCommand_PauseResumeCutting_BD100_7 : CyreRaCommandNoResponseBase
    {
        public CyreRaCommand_PauseResumeCutting_BD100_7()
        {
            _cmd = "BD:100,7;";
        }
    }
}
