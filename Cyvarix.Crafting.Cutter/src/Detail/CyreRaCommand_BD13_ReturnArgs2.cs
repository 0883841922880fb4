/*
 * Queries progress with ';BD:13;' and returns the two signed integers of an 'RCMD=13,a,b;' reply
 * as IntArgs, with no specialResponse. A reply that doesn't match gives null.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

/// <summary>
/// 指令 数据处理进度查询，2返回值版本
/// </summary>
public class CyreRaCommand_BD13_ReturnArgs2 : CyreRaCommand
{
    private Regex _rx = new Regex(@"RCMD=13,([-0-9]+),([-0-9]+);");

    public override byte[] FormCommand(object[] objects = null) => AsciiToBytes(";BD:13;");
    public override bool HasResponse() => true;

    // 获取数据处理进度
    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var match = _rx.Match(BytesToAscii(response));
        if (!match.Success)
        {
            return null;
        }

        // A count of 3 means the whole match plus two captures.
        if (match.Groups.Count != 3)
        {
            return null;
        }
        var args = Enumerable.Range(0, match.Groups.Count).Select(i => match.Groups[i]).Skip(1).Select(x => int.Parse(x.Value)).ToArray();
        return new CyreRaCommandResponse
        {
            IntArgs = new int[] { args[0], args[1] }
        };
    }
}
