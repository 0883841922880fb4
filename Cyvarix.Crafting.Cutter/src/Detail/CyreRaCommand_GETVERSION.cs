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
        // The firmware version query, as CyreRaCommand_RSVER sends and reads it.
        _cmd = "RSVER;";
        _regex = new Regex("SVER=([^ ;]*)");
    }

    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var data = base.ParseResponse(response);
        if (data == null)
        {
            return null;
        }

        // Lowercased so the value compares the same whatever case the machine sends.
        var version = data.Value.StringArgs.ElementAt(0).ToLower();  // NOTE special handling

        return new CyreRaCommandResponse
        {
            StringArgs = new string[] { version },
            specialResponse = data.Value.specialResponse,
        };
    }
}
