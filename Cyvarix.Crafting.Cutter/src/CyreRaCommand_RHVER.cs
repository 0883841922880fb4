/*
 * Sets up the RHVER; query, capturing the value after HVER= up to a space, semicolon or comma.
 */
using Cyvarix.Crafting.Cutter.Detail;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter
{
    public class CyreRaCommand_RHVER : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RHVER()
        {
            _cmd = "RHVER;";
            _regex = new Regex("HVER=([^ ;,]*)");
        }
    }
}
