/*
 * Sends 'BD:36,-10000,0,1;' and returns the digits and commas after 'RCMD=36,' as one unsplit
 * string.
 */
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter.Detail;


/// <summary>
/// 天工吐出素材
/// </summary>
public class CyreRaCommand_ejectMat_BD36_N10000 : CyreRaCommandVersionBase
{
    public CyreRaCommand_ejectMat_BD36_N10000() : base()
    {
        _cmd = "BD:36,-10000,0,1;";
        _regex = new Regex(@"RCMD=36,([0-9,]*);");
    }
}
