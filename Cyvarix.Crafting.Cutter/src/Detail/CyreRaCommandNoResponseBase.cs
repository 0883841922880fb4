/*
 * Base for commands that send the fixed ASCII text a subclass puts in _cmd and never parse a
 * reply.
 */
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;

public class CyreRaCommandNoResponseBase : CyreRaCommand
{
    protected Regex _regex;
    protected string _cmd;

    public override byte[] FormCommand(object[] objects = null) => AsciiToBytes(_cmd);
    public override bool HasResponse() => false;
    public override CyreRaCommandResponse? ParseResponse(byte[] response) => null;
}
