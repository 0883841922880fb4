/*
 * Queries machine status with ';BD:10;' and turns the three integers of an 'RCMD=10,a,b,c;' reply
 * into IntArgs plus a status classification.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommand_BD10_ReturnArgs3 : CyreRaCommand
{
    private Regex _rx = new Regex(@"RCMD=10,([-0-9]+),([-0-9]+),([-0-9]+);");

    public override byte[] FormCommand(object[] objects = null) => AsciiToBytes(";BD:10;");
    public override bool HasResponse() => true;

    // 获取机器状态
    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var match = _rx.Match(BytesToAscii(response));
        if (!match.Success)
        {
            return null;
        }

        // A count of 4 means the whole match plus the three captures.
        if (match.Groups.Count != 4)
        {
            return null;
        }
        // Skip(1) drops group 0, the whole match, and leaves the three numbers in reply order.
        var args = Enumerable.Range(0, match.Groups.Count).Select(i => match.Groups[i]).Skip(1).Select(x => int.Parse(x.Value)).ToArray();
        if (args == null)
        {
            return null;
        }

        var status = (args[0], args[1], args[2]);

        switch ((args[0], args[1], args[2]))
        {
            // This case is checked before the Item1 > 0 rule, so (1,0,2) reports blade error
            // rather than paused. Its IntArgs is reported as {0,0,2}, not the raw values.
            case var _ when status is (1, 0, 2):
                return new CyreRaCommandResponse
                {
                    specialResponse = CyreRaCommandResponseType.machineStatus_blade_error,
                    IntArgs = new int[] { 0, 0, 2 }
                };
            // Any first value above zero is busy when the second value is above zero, for example
            // (3,1,0). Otherwise it is paused, for example (2,0,2).
            case var _ when status.Item1 > 0:
                return new CyreRaCommandResponse
                {
                    specialResponse = status.Item2 switch
                    {
                        > 0 => CyreRaCommandResponseType.machineStatus_busy,
                        _ => CyreRaCommandResponseType.machineStatus_paused,
                    },
                    IntArgs = new int[] { args[0], args[1], args[2] }
                };
            case var _ when status is (0, 0, 0):
                return new CyreRaCommandResponse
                {
                    specialResponse = CyreRaCommandResponseType.machineStatus_standby,
                    IntArgs = new int[] { 0, 0, 0 }
                };
            case var _ when status is (0, 0, 2):
                return new CyreRaCommandResponse
                {
                    specialResponse = CyreRaCommandResponseType.machineStatus_blade_error,
                    IntArgs = new int[] { 0, 0, 2 }
                };
            // Reached for a first value of 0 or below that is neither (0,0,0) nor (0,0,2), for
            // example (0,1,0) or (-1,0,0). IntArgs is kept and specialResponse stays null.
            default:
                return new CyreRaCommandResponse
                {
                    IntArgs = new int[] { args[0], args[1], args[2] }
                };
        }
    }
}
