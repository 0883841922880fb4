/*
 * Covers commands that expect no reply. Each subclass only sets its ASCII text in the constructor,
 * FormCommand sends that text unchanged, and the base reports no reply and parses nothing.
 */
using System.Text.RegularExpressions;

namespace EmbroideryApp.Cutter.Detail
{
    public class CyreRaCommandNoResponseBase : CyreRaCommand
    {
        protected Regex _regex;
        protected string _cmd;
        /// <summary>
        /// The objects argument is ignored, and a subclass that never set _cmd produces an empty
        /// byte array.
        /// </summary>
        public override byte[] FormCommand(object[] objects = null)
        {
            return AsciiToBytes(_cmd);
        }

        public override bool HasResponse()
        {
            return false;
        }

        /// <summary>
        /// Always null, in line with HasResponse returning false.
        /// </summary>
        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            return null;
        }
    }

    public class CyreRaCommand_PauseResumeCutting_BD100_7
            : CyreRaCommandNoResponseBase
    {
        public CyreRaCommand_PauseResumeCutting_BD100_7()
        {
            _cmd = "BD:100,7;";
        }
    }

    public class CyreRaCommand_CancelCutting_BD100_6 : CyreRaCommandNoResponseBase
    {
        public CyreRaCommand_CancelCutting_BD100_6()
        {
            _cmd = "BD:100,6;";
        }
    }

    public class CyreRaCommand_StartCutting_BD100_17 : CyreRaCommandNoResponseBase
    {
        public CyreRaCommand_StartCutting_BD100_17()
        {
            _cmd = "BD:100,17;";
        }
    }

    public class CyreRaCommand_ReturnToOriginPoint_100_16 : CyreRaCommandNoResponseBase
    {
        public CyreRaCommand_ReturnToOriginPoint_100_16()
        {
            _cmd = "BD:100,16;";
        }
    }
}
