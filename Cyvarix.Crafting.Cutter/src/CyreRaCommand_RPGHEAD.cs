/*
 * Sets up the RPGHEAD; query and maps the captured PGHEAD= value to a known head type.
 */
using Cyvarix.Crafting.Cutter.Detail;
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Cutter
{
    public class CyreRaCommand_RPGHEAD : CyreRaCommandVersionBase
    {
        public CyreRaCommand_RPGHEAD()
        {
            _cmd = "RPGHEAD;";
            _regex = new Regex("PGHEAD=([^ ;]*)");
        }

        /// <summary>
        /// Matches the first captured group exactly and case-sensitively against three head names;
        /// any other value, including an empty capture, gives null.
        /// </summary>
        protected override CyreRaCommandResponseType? SpecialResponseHandler(GroupCollection groups)
        {
            var detail = groups[1].Value;

            if (detail?.Equals("PGDIYA") == true)
            {
                return CyreRaCommandResponseType.pghead_12inch_PGDIYA;
            }
            else if (detail?.Equals("PGSFSLQB") == true)
            {
                return CyreRaCommandResponseType.pghead_24inch_PGSFSLQB;
            }
            else if (detail?.Equals("PGSKYCL") == true)
            {
                return CyreRaCommandResponseType.pghead_c16inch_PGSKYCL;
            }

            return null;
        }
    }
}
