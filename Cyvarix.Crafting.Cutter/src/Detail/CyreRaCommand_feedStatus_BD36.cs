/*
 * Queries feed status with 'BD:36;' and splits the captured digits on commas. Exactly two integers
 * map to fedOut for (0,0) and to fedIn for any other pair. Any other count, or a failed parse,
 * gives null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;


/// <summary>
/// 天工查看feed状态
/// </summary>
public class CyreRaCommand_feedStatus_BD36 : CyreRaCommandVersionBase {
    public CyreRaCommand_feedStatus_BD36() : base()
    {
        _cmd = "BD:36;";
        _regex = new Regex(@"RCMD=36,([0-9,]*);");
    }

    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var data = base.ParseResponse(response);
        if (data == null)
        {
            return null;
        }

        var args = data.Value.StringArgs.ElementAt(0).Split(',');
        if (args.Length != 2)
        {
            return null;
        }

        // int.Parse throws on an empty field. For example, 'RCMD=36,5,;' splits into ['5',''], and
        // the catch turns that into null.
        try
        {
            var intArgs = (int.Parse(args[0]), int.Parse(args[1]));
            return new CyreRaCommandResponse
            {
                specialResponse = intArgs switch 
                {
                    (0, 0) => CyreRaCommandResponseType.fedOut,
                    _ => CyreRaCommandResponseType.fedIn,
                },
                IntArgs = new int[] { intArgs.Item1, intArgs.Item2 }
            };
        }
        catch
        {
            return null;
        }
    }
}
