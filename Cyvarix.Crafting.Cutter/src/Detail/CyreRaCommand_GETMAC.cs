/*
 * Requests the MAC with 'GETMAC;' and takes the colon-separated hex captured after 'MAC=' through
 * the base parser. It returns that value lowercased, so callers see one letter case whichever case
 * the device sent.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 汉邦 mac, 和天工MEC 都用的获取mac指令
/// </summary>
public class CyreRaCommand_GETMAC : CyreRaCommandVersionBase
{
    public CyreRaCommand_GETMAC() : base()
    {
        _cmd = "GETMAC;";
        // Leading semicolons or spaces are allowed, but the trailing ';' is required.
        _regex = new Regex(@"[; ]*MAC=([0-9a-fA-F:]+);");
    }

    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var data = base.ParseResponse(response);
        if (data == null)
        {
            return null;
        }

        var mac = data.Value.StringArgs.ElementAt(0).ToLower();  // NOTE special handling

        return new CyreRaCommandResponse
        {
            StringArgs = new string[] { mac },
            specialResponse = data.Value.specialResponse,
        };
    }
}
