using System.Text;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;

namespace quaviZo.Tests.Cutter;

public class CutterParserTests
{
    /// <summary>
    /// Each parse builds a fresh command from its key.
    /// </summary>
    private static readonly Dictionary<string, Func<CyreRaCommand>> Commands = new()
    {
        ["BD10"] = () => new CyreRaCommand_BD10_ReturnArgs3(),
        ["BD13"] = () => new CyreRaCommand_BD13_ReturnArgs2(),
        ["BD36"] = () => new CyreRaCommand_feedStatus_BD36(),
        ["EJECT"] = () => new CyreRaCommand_ejectMat_BD36_N10000(),
        ["BD50"] = () => new CyreRaCommand_firmware_language_BD50(),
        ["GETMAC"] = () => new CyreRaCommand_GETMAC(),
        ["WIFIMAC"] = () => new CyreRaCommand_SETWIFI3_GetMac(),
        ["WIFIVER"] = () => new CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion(),
        ["RSVER"] = () => new CyreRaCommand_RSVER(),
        ["RHVER"] = () => new CyreRaCommand_RHVER(),
        ["RPGHEAD"] = () => new CyreRaCommand_RPGHEAD(),
    };

    /// <summary>
    /// Flattens a response to "special|ints|strings", with missing arrays printed empty. A null
    /// result means the reply was rejected.
    /// </summary>
    private static string Parse(string command, string reply)
    {
        var r = Commands[command]().ParseResponse(Encoding.ASCII.GetBytes(reply));
        return r == null ? null : $"{r.Value.specialResponse}|{string.Join(",", r.Value.IntArgs ?? [])}|{string.Join(",", r.Value.StringArgs ?? [])}";
    }

    /// <summary>
    /// A blade error (fourth field 2) outranks the run state and zeroes the first field.
    /// Combinations with no special response still parse. A wrong argument count, a wrong command
    /// number, or an empty or negative feed field is rejected. Any nonzero feed field means fed in.
    /// </summary>
    [Theory]
    [InlineData("BD10", "RCMD=10,0,0,0;", "machineStatus_standby|0,0,0|")]
    [InlineData("BD10", "RCMD=10,3,5,0;", "machineStatus_busy|3,5,0|")]
    [InlineData("BD10", "RCMD=10,2,0,0;", "machineStatus_paused|2,0,0|")]
    [InlineData("BD10", "RCMD=10,0,0,2;", "machineStatus_blade_error|0,0,2|")]
    [InlineData("BD10", "RCMD=10,1,0,2;", "machineStatus_blade_error|0,0,2|")]
    [InlineData("BD10", "RCMD=10,0,1,0;", "|0,1,0|")]
    [InlineData("BD10", "RCMD=10,-1,0,0;", "|-1,0,0|")]
    [InlineData("BD10", "RCMD=10,0;", null)]
    [InlineData("BD13", ";RCMD=13,40,100;", "|40,100|")]
    [InlineData("BD13", "RCMD=13,-1,5;", "|-1,5|")]
    [InlineData("BD13", ";RCMD=12,40,100;", null)]
    [InlineData("BD36", "RCMD=36,0,0;", "fedOut|0,0|")]
    [InlineData("BD36", "RCMD=36,1,0;", "fedIn|1,0|")]
    [InlineData("BD36", "RCMD=36,0,3;", "fedIn|0,3|")]
    [InlineData("BD36", "RCMD=36,1;", null)]
    [InlineData("BD36", "RCMD=36,1,2,3;", null)]
    [InlineData("BD36", "RCMD=36,,5;", null)]
    [InlineData("BD36", "RCMD=36,-1,0;", null)]
    [InlineData("EJECT", "RCMD=36,0,0;", "||0,0")]
    [InlineData("EJECT", "RCMD=37,0,0;", null)]
    public void Status_progress_and_feed_replies(string command, string reply, string expected) =>
        Assert.Equal(expected, Parse(command, reply));

    /// <summary>
    /// Version text stops at a space and HVER keeps only its first field. Head names match
    /// case-sensitively. GETMAC lower-cases and accepts only hex, while the Wi-Fi MAC keeps the
    /// case it was sent in. A version with letters is rejected.
    /// </summary>
    [Theory]
    [InlineData("RSVER", "SVER=V2.400;", "||V2.400")]
    [InlineData("RSVER", ";SVER=V2.400 x;", "||V2.400")]
    [InlineData("RHVER", "HVER=V1.0,7;", "||V1.0")]
    [InlineData("RHVER", "VER=V1.0;", null)]
    [InlineData("RPGHEAD", "PGHEAD=PGDIYA;", "pghead_12inch_PGDIYA||PGDIYA")]
    [InlineData("RPGHEAD", "PGHEAD=PGSFSLQB;", "pghead_24inch_PGSFSLQB||PGSFSLQB")]
    [InlineData("RPGHEAD", "PGHEAD=PGSKYCL;", "pghead_c16inch_PGSKYCL||PGSKYCL")]
    [InlineData("RPGHEAD", "PGHEAD=pgdiya;", "||pgdiya")]
    [InlineData("GETMAC", "MAC=AA:0B:cc;", "||aa:0b:cc")]
    [InlineData("GETMAC", "MAC=zz:00;", null)]
    [InlineData("WIFIMAC", "MAC=aa:bb;WIFIVER=1.2.3;", "||aa:bb")]
    [InlineData("WIFIMAC", "MAC=AA:BB;WIFIVER=1.2.3;", "||AA:BB")]
    [InlineData("WIFIVER", "MAC=aa:bb;WIFIVER=1.2.3;", "||1.2.3")]
    [InlineData("WIFIVER", "WIFIVER=1.2b;", null)]
    [InlineData("BD50", "RCMD=50,2,1;", "||2,1")]
    [InlineData("BD50", "RCMD=50,x;", null)]
    public void Version_mac_head_and_language_replies(string command, string reply, string expected) =>
        Assert.Equal(expected, Parse(command, reply));
}
