/*
 * Probes a connection with three identification commands, then returns a factory that builds
 * protocol commands by type. Each probe is sent with a 1500 ms timeout and its reply read with a
 * 500 ms timeout. The first string argument of a parsed reply is stored by probe index, and a new
 * Factory is returned whether or not any probe succeeded.
 */
using System.Linq;
using System.Threading.Tasks;
using EmbroideryApp.Cutter.Detail;

namespace EmbroideryApp.Cutter
{
    public class CyreRaCommandFactoryFactory : ICyreRaCommandFactoryFactory {
        class Factory : CyreRaCommandFactory
        {
            /// <summary>
            /// Each call returns a fresh command instance, and an enum value outside the nine
            /// listed members, such as a cast integer, reaches the throw.
            /// </summary>
            public override CyreRaCommand CreateCommand(CyreRaCommandType type)
            {
                switch (type)
                {
                    case CyreRaCommandType.machineStatus_bd10: return new CyreRaCommand_BD10_ReturnArgs3();
                    case CyreRaCommandType.dataProcessingProgress_bd13: return new CyreRaCommand_BD13_ReturnArgs2();
                    case CyreRaCommandType.feedStatus_bd36: return new CyreRaCommand_feedStatus_BD36();
                    case CyreRaCommandType.ejectMat_bd36_N10000: return new CyreRaCommand_ejectMat_BD36_N10000();
                    case CyreRaCommandType.pauseResumeCutting_bd100_7: return new CyreRaCommand_PauseResumeCutting_BD100_7();
                    case CyreRaCommandType.startCutting_bd100_17: return new CyreRaCommand_StartCutting_BD100_17();
                    case CyreRaCommandType.cancelCutting_bd100_6: return new CyreRaCommand_CancelCutting_BD100_6();
                    case CyreRaCommandType.getMacAddress: return new CyreRaCommand_GETMAC();
                    case CyreRaCommandType.returnToOriginPoint: return new CyreRaCommand_ReturnToOriginPoint_100_16();
                }
                throw new System.ArgumentOutOfRangeException(nameof(type));
            }
        }
        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through an
        /// ICyreRaCommandFactoryFactory reference.
        /// </summary>
        async Task<CyreRaCommandFactory> ICyreRaCommandFactoryFactory.CreateFactory(ICutterConnection connection)
        {
            var cmds = new CyreRaCommand[] {
                new CyreRaCommand_RSVER(),
                new CyreRaCommand_RHVER(),
                new CyreRaCommand_RPGHEAD(),
            };
            var versions = new string[3];
            foreach (var (cmd, i) in cmds.Select((cmd, i) => (cmd, i)))
            {
                if (!await connection.SendBytes(cmd.FormCommand(), 1500))
                {
                    // A failed send skips to the next probe while the connection is still valid
                    // and open, and once it is not, probing stops.
                    if (connection.IsValidAndOpen) continue;
                    else break;
                }

                var buff = await connection.RecvBytes(500);
                // A null reply or an unparsable one leaves that slot of versions null.
                if (buff != null)
                {
                    var x = cmd.ParseResponse(buff);
                    if (x != null)
                    {
                        var z = x.Value.StringArgs.ElementAt(0);
                        versions[i] = z;
                    }
                }
            }
            return new Factory();
        }
    }
}
