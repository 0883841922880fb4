/*
 * Sets up the RSVER; query, capturing the value after SVER= up to a space or semicolon.
 */
using Cyvarix.Crafting.Cutter.Detail;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter
{
    public class CyreRaCommand_RSVER : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RSVER()
        {
            _cmd = "RSVER;";
            _regex = new Regex("SVER=([^ ;]*)");
        }
    }
}
