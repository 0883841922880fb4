/*
 * Defines the command model for an ASCII cutter protocol and the factory that hands out commands.
 * CreateFactory sends three version queries over the given connection, one at a time. It waits up
 * to 1500 ms for each send and 500 ms for each reply, and keeps the first string argument of each
 * parsed reply. It then returns a Factory whose CreateCommand maps each CyreRaCommandType to a new
 * concrete command. Callers send the bytes from FormCommand and pass any reply to ParseResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Cutter;

/// <summary>
/// Cyrera, aka 天工, aka Crafting-maestro aka 精灵工坊 protocol
/// Based on V1.0_SkyCLCU_proto_en.pdf
/// 20240428
/// </summary>

/// <summary>
/// 天工裁切 ASCII 通信协议
/// </summary>
public class CyreRaCommandFactoryFactory : ICyreRaCommandFactoryFactory
{
    async Task<CyreRaCommandFactory> ICyreRaCommandFactoryFactory.CreateFactory(ICutterConnection connection)
    {
        var getVerCmd = new CyreRaCommand_RSVER();

        var getHVerCmd = new CyreRaCommand_RHVER();

        var getRPGHEADCmd = new CyreRaCommand_RPGHEAD();

        var versionQueries = new CyreRaCommand[] { getVerCmd, getHVerCmd, getRPGHEADCmd };
        var versions = new string[versionQueries.Length];

        // Select pairs each query with its index, so a reply lands in the matching versions slot.
        // A slot stays null when the send, the receive or the parse fails.
        foreach (var (cmd, i) in versionQueries.Select((cmd, i) => (cmd, i)))
        {
            if (!await connection.SendBytes(cmd.FormCommand(), timeoutInMilliseconds: 1500))
            {
                // A failed send on a still-open connection skips only this query. Once the
                // connection is no longer valid and open, the remaining queries are dropped, but a
                // factory is still returned.
                if (connection.IsValidAndOpen)
                {
                    continue;
                }

                break;
            }
            else
            {
                var response = await connection.RecvBytes(500);
                if (response != null)
                {
                    // 解析响应
                    var data = cmd.ParseResponse(response);
                    if (data != null)
                    {
                        versions[i] = data.Value.StringArgs.ElementAt(0);
                    }
                }
            }
        }
        return new Factory();
    }

    private class Factory : CyreRaCommandFactory
    {
        /// <summary>
        /// Each call returns a fresh instance. Every declared enum value has a case, so the throw
        /// is reached only for an integer cast to the enum outside its members.
        /// </summary>
        public override CyreRaCommand CreateCommand(CyreRaCommandType type)
        {
            switch (type)
            {
                case CyreRaCommandType.machineStatus_bd10:
                    return new Detail.CyreRaCommand_BD10_ReturnArgs3();
                case CyreRaCommandType.dataProcessingProgress_bd13:
                    return new Detail.CyreRaCommand_BD13_ReturnArgs2();
                case CyreRaCommandType.feedStatus_bd36:
                    return new Detail.CyreRaCommand_feedStatus_BD36();
                case CyreRaCommandType.ejectMat_bd36_N10000:
                    return new Detail.CyreRaCommand_ejectMat_BD36_N10000();
                case CyreRaCommandType.pauseResumeCutting_bd100_7:
                    return new Detail.CyreRaCommand_PauseResumeCutting_BD100_7();
                case CyreRaCommandType.startCutting_bd100_17:
                    return new Detail.CyreRaCommand_StartCutting_BD100_17();
                case CyreRaCommandType.cancelCutting_bd100_6:
                    return new Detail.CyreRaCommand_CancelCutting_BD100_6();
                case CyreRaCommandType.getMacAddress:
                    return new Detail.CyreRaCommand_GETMAC();
                case CyreRaCommandType.returnToOriginPoint:
                    return new Detail.CyreRaCommand_ReturnToOriginPoint_100_16();

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
/// <summary>
/// Parsers fill only the fields they use, so any of these fields can be null. For example, the
/// BD:10 parser leaves StringArgs unset.
/// </summary>
public struct CyreRaCommandResponse
{
    public IEnumerable<int> IntArgs;
    public IEnumerable<string> StringArgs;
    public CyreRaCommandResponseType? specialResponse;
}
public enum CyreRaCommandResponseType
{
    machineStatus_standby,
    machineStatus_busy,
    machineStatus_paused,
    machineStatus_blade_error,
    fedIn,
    fedOut,
    pghead_12inch_PGDIYA,
    pghead_24inch_PGSFSLQB,
    pghead_c16inch_PGSKYCL,
}
/// <summary>
/// ParseResponse returns null when a reply doesn't fit the command's format. The helpers map a null
/// string to an empty array and null bytes to an empty string.
/// </summary>
public abstract class CyreRaCommand
{
    public abstract byte[] FormCommand(object[] objects = null);
    public abstract bool HasResponse();
    public abstract CyreRaCommandResponse? ParseResponse(byte[] response);
    protected byte[] AsciiToBytes(string ascii) => ascii != null ? System.Text.Encoding.ASCII.GetBytes(ascii) : new byte[] { };
    protected string BytesToAscii(byte[] bytes) => bytes != null ? System.Text.Encoding.ASCII.GetString(bytes) : "";
}

public enum CyreRaCommandType
{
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
public abstract class CyreRaCommandFactory
{
    public abstract CyreRaCommand CreateCommand(CyreRaCommandType type);
}
