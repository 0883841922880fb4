/*
 * Models the cutter's text protocol. Each command turns itself into ASCII bytes, reports whether a
 * reply is expected, and parses a reply into a response. That response carries integer or string
 * arguments and an optional recognised state, and a factory maps a command type to a command.
 */
namespace EmbroideryApp.Cutter
{
    public enum CyreRaCommandResponseType {
        machineStatus_standby,
        machineStatus_busy,
        machineStatus_paused,
        machineStatus_blade_error,
        fedIn,
        fedOut,
        /// <summary>
        /// The first six members take 0 to 5, so these three are 6, 7 and 8.
        /// </summary>
        pghead_12inch_PGDIYA = 6,
        pghead_24inch_PGSFSLQB,
        pghead_c16inch_PGSKYCL,
    }

    public enum CyreRaCommandType {
        machineStatus_bd10,
        dataProcessingProgress_bd13,
        feedStatus_bd36,
        ejectMat_bd36_N10000,
        pauseResumeCutting_bd100_7,
        startCutting_bd100_17,
        cancelCutting_bd100_6,
        getMacAddress,
        returnToOriginPoint,
    }

    public struct CyreRaCommandResponse {
        public System.Collections.Generic.IEnumerable<int>  IntArgs;
        public System.Collections.Generic.IEnumerable<string>    StringArgs;
        public CyreRaCommandResponseType? specialResponse;
    }
    public abstract class CyreRaCommand {
        public abstract byte[] FormCommand(object[] objects = null);
        public abstract bool HasResponse();
        public abstract CyreRaCommandResponse? ParseResponse(byte[] response);

        /// <summary>
        /// Null yields an empty array, and characters outside ASCII encode as '?'.
        /// </summary>
        protected byte[] AsciiToBytes(string ascii) {
            return ascii != null ? System.Text.Encoding.ASCII.GetBytes(ascii) : new byte[0];
        }

        protected string BytesToAscii(byte[] bytes) {
            return bytes != null ? System.Text.Encoding.ASCII.GetString(bytes) : "";
        }
    }

    public abstract class CyreRaCommandFactory {
        public abstract CyreRaCommand CreateCommand(CyreRaCommandType type);
    }
}
