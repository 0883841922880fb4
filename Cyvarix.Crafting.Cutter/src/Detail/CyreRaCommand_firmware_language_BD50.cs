/*
 * Sends 'BD:50;' and returns the digits and commas after 'RCMD=50,', up to the next ';', as one
 * lowercased string. The base's specialResponse is carried over.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 汉邦使用，获取固件现在使用的语言
/// </summary>
public class CyreRaCommand_firmware_language_BD50 : CyreRaCommandVersionBase
{
    public CyreRaCommand_firmware_language_BD50() : base()
    {
        _cmd = "BD:50;";
        _regex = new Regex(@"RCMD=50,([0-9,]*);");
    }

    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        // A null from the base means no match or a wrong group count, and it passes straight
        // through.
        var data = base.ParseResponse(response);
        if (data == null)
        {
            return null;
        }

        string firmware = data.Value.StringArgs.ElementAt(0).ToLower();  // NOTE special handling

        return new CyreRaCommandResponse
        {
            StringArgs = new string[] { firmware },
            specialResponse = data.Value.specialResponse,
        };
    }
}
