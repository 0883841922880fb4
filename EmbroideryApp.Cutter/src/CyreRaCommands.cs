/*
 * Defines command objects, each holding the text to send and a regex whose group 1 captures the
 * reply's value after a KEY= marker, up to a space or ';'. RPGHEAD also maps the captured head
 * code to a response type.
 */
using EmbroideryApp.Cutter.Detail;
using System;
using System.Text.RegularExpressions;

namespace EmbroideryApp.Cutter
{
    public class CyreRaCommand_RSVER : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RSVER()
        {
            this._cmd = "RSVER;";
            this._regex = new Regex(@"SVER=([^ ;]*)");
        }
    }

    public class CyreRaCommand_RHVER : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RHVER()
        {
            this._cmd = "RHVER;";
            // This pattern also stops at a comma, so a reply containing HVER=1.2,X captures 1.2.
            this._regex = new Regex(@"HVER=([^ ;,]*)");
        }
    }

    public class CyreRaCommand_RPID : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RPID()
        {
            this._cmd = "RPID;";
            this._regex = new Regex(@"PID=([^ ;]*)");
        }
    }

    public class CyreRaCommand_RPGHEAD : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RPGHEAD()
        {
            this._cmd = "RPGHEAD;";
            this._regex = new Regex(@"PGHEAD=([^ ;]*)");
        }

        /// <summary>
        /// Maps three known head codes in group 1 to their response types. Any other value,
        /// including an empty capture, returns null.
        /// </summary>
        protected override CyreRaCommandResponseType? SpecialResponseHandler(GroupCollection groups)
        {
            var pghead = groups[1].Value;
            if (pghead?.Equals("PGDIYA") == true)
                return CyreRaCommandResponseType.pghead_12inch_PGDIYA;
            else if (pghead?.Equals("PGSFSLQB") == true)
                return CyreRaCommandResponseType.pghead_24inch_PGSFSLQB;
            else if (pghead?.Equals("PGSKYCL") == true)
                return CyreRaCommandResponseType.pghead_c16inch_PGSKYCL;
            else
                return null;
        }
    }
}
