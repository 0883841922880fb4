/*
 * Base for commands whose reply carries one captured value. Subclasses set _cmd and a single-group
 * _regex, and ParseResponse returns that group as the only StringArgs entry, tagged by the
 * overridable SpecialResponseHandler.
 */
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommandVersionBase : CyreRaCommand
{
    protected Regex _regex;
    protected string _cmd;

    public override byte[] FormCommand(object[] objects = null) => AsciiToBytes(_cmd);
    public override bool HasResponse() => true;

    protected virtual CyreRaCommandResponseType? SpecialResponseHandler(GroupCollection groups) => null;

    /// <summary>
    /// 汉邦和天工MEC都在用的指令
    /// </summary>
    public override CyreRaCommandResponse? ParseResponse(byte[] response)
    {
        var match = _regex.Match(BytesToAscii(response));
        if (!match.Success)
        {
            return null;
        }

        // Groups.Count includes the whole match, so 2 means exactly one capture group.
        if (match.Groups.Count != 2)
        {
            return null;
        }

        var special = SpecialResponseHandler(match.Groups);

        var value = match.Groups[1].Value;
        return new CyreRaCommandResponse
        {
            StringArgs = new string[] { value },
            specialResponse = special
        };
    }
}
