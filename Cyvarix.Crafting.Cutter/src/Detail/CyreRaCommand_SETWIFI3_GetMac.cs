using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 天工MEC在用的设定WIFI的指令
/// </summary>
public class CyreRaCommand_SETWIFI3_GetMac : CyreRaCommandVersionBase
{
    public CyreRaCommand_SETWIFI3_GetMac() : base()
    {
        _cmd = "SETWIFI=3;";
        // Both lowercase and uppercase hex digits are accepted here.
        _regex = new Regex(@"[; ]*MAC=([0-9a-fA-F:]+);");
    }
}
