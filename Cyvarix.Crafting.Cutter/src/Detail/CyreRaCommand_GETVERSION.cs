using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 汉邦 和 天工 MEC 都在用的获取固件版本
/// </summary>
public class CyreRaCommand_GETVERSION : CyreRaCommandVersionBase
{
    public CyreRaCommand_GETVERSION() : base()
    {
        // Sends the same query and pattern as CyreRaCommand_GETMAC.
        _cmd = "GETMAC;";
        _regex = new Regex(@"[; ]*MAC=([0-9a-fA-F:]+);");
    }

    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var data = base.ParseResponse(response);
        if (data == null)
        {
            return null;
        }

        // Lowercased so the value compares the same whatever case the machine sends.
        var mac = data.Value.StringArgs.ElementAt(0).ToLower();  // NOTE special handling

        return new CyreRaCommandResponse
        {
            StringArgs = new string[] { mac },
            specialResponse = data.Value.specialResponse,
        };
    }
}
