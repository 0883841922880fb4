/*
 * Sets up the RPID; query, capturing the value after PID= up to a space or semicolon.
 */
using Cyvarix.Crafting.Cutter.Detail;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter
{
    public class CyreRaCommand_RPID : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RPID()
        {
            _cmd = "RPID;";
            _regex = new Regex("PID=([^ ;]*)");
        }
    }
}
