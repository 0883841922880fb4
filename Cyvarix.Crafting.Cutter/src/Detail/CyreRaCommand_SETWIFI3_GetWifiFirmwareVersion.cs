/*
 * Sends 'SETWIFI=3;' and captures the dotted numeric text after 'WIFIVER='. The base parser
 * returns it unchanged as the single string.
 */
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 天工MEC在用的设定WIFI的指令
/// </summary>
public class CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion : CyreRaCommandVersionBase
{
    public CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion() : base()
    {
        _cmd = "SETWIFI=3;";
        _regex = new Regex(@"[; ]*WIFIVER=([0-9.]+);");
    }
}
