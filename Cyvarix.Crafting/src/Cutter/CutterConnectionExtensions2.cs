/*
 * Builds the ASCII command strings sent to a cutter over an ICutterConnection and checks the text
 * it replies with. No-reply commands are sent once and report only whether sending succeeded.
 * Reply commands are sent, then one receive is read and decoded as ASCII. The caller then passes
 * that text, with the same command value, to IsCommandReplyValid, which checks only its leading
 * prefix.
 */
using System.Text;
using static NetworkConnection.NetworkUtilities;

namespace Cyvarix.Crafting.Cutter
{
    internal static class CutterConnectionExtensions2
    {
        /// <summary>
        /// Returns false for an unknown command, for UpWiFi without a parameter, and when sending
        /// fails or throws; exceptions are swallowed here.
        /// </summary>
        internal static async Task<bool> SendCommandNoResponseAsync(this ICutterConnection connection,
            CyreRaCommandNoReply command,
            string? parameter = null)
        {
            string sendData;

            switch (command)
            {
                case CyreRaCommandNoReply.PauseResume:
                    sendData = "BD:100,7;";
                    break;

                case CyreRaCommandNoReply.Cancel:
                    sendData = "BD:100,6;";
                    break;

                case CyreRaCommandNoReply.Start:
                    sendData = "BD:100,17;";
                    break;

                case CyreRaCommandNoReply.MoveToOrigin:
                    sendData = "IN;U0,0;@;";
                    break;

                case CyreRaCommandNoReply.UpWiFi:
                    // Only UpWiFi uses parameter, and the other commands ignore it; with "abc" the
                    // text sent is "UPWIFI=abc;".
                    if (parameter == null)
                        return false;

                    sendData = "UPWIFI=" + parameter + ";";
                    break;

                default:
                    return false;
            }

            try
            {
                return await connection.SendAsciiText(sendData);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for an unknown command or a failed send, "" when the receive yields null,
        /// and otherwise the reply as ASCII text. Unlike the no-reply variant, exceptions from
        /// sending or receiving are not caught here.
        /// </summary>
        public static async Task<string?> SendCommandWithResponseAsync(this ICutterConnection connection,
            CyreRaCommandWithReply command,
            int sendDataSize = 0)
        {
            string sendData;

            switch (command)
            {
                case CyreRaCommandWithReply.HardwareVersion:
                    sendData = "RHVER;";
                    break;

                case CyreRaCommandWithReply.SoftwareVersion:
                    sendData = "RSVER;";
                    break;

                case CyreRaCommandWithReply.MACAddress:
                    sendData = "GETMAC;";
                    break;

                case CyreRaCommandWithReply.FindMachineStatus:
                    sendData = "BD:10;";
                    break;

                case CyreRaCommandWithReply.GetReadyForIncomingData:
                    // sendDataSize is used only here and in the next case; 512 gives
                    // "BD:20,512,1;", and the default 0 gives "BD:20,0,1;".
                    sendData = "BD:20," + sendDataSize + ",1;";
                    break;

                case CyreRaCommandWithReply.ReportReceivedDataCount:
                    sendData = "wBD:20," + sendDataSize + ",0;";
                    break;

                case CyreRaCommandWithReply.ReportCuttingProgress:
                    sendData = "BD:13;";
                    break;

                case CyreRaCommandWithReply.CheckMaterialLoadingStatus:
                    sendData = "BD:36;";
                    break;

                case CyreRaCommandWithReply.LoadMaterialWithButton:
                    sendData = "BD:36,0,0,0;";
                    break;

                case CyreRaCommandWithReply.LoadMaterialImmediately:
                    sendData = "BD:36,0,0,1;";
                    break;

                case CyreRaCommandWithReply.UnloadMaterialImmediately:
                    sendData = "BD:36,-10000,0;";
                    break;

                default:
                    return null;
            }

            if (!await connection.SendAsciiText(sendData))
                return null;

            var reply = await connection.RecvBytes();
            // Mapping a null receive to "" lets callers tell a failed send (null) from a missing
            // reply (""); IsCommandReplyValid rejects both.
            if (reply == null)
                return "";

            return Encoding.ASCII.GetString(reply);
        }

        public static bool IsCommandReplyValid(string? commandReply, CyreRaCommandWithReply command)
        {
            if (commandReply == null || commandReply.Length == 0)
                return false;

            switch (command)
            {
                case CyreRaCommandWithReply.HardwareVersion:
                    return commandReply.StartsWith("HVER=V");

                case CyreRaCommandWithReply.SoftwareVersion:
                    // Prefixes match case-sensitively, and only some accept a leading ';':
                    // ";SVER=V1" passes here, but "RCMD=20," would fail below.
                    return commandReply.StartsWith("SVER=V") || commandReply.StartsWith(";SVER=V");

                case CyreRaCommandWithReply.MACAddress:
                    return commandReply.StartsWith("MAC=");

                case CyreRaCommandWithReply.FindMachineStatus:
                    return commandReply.StartsWith("RCMD=10,");

                // Both data-transfer commands expect the same prefix, so this check alone cannot
                // tell their replies apart.
                case CyreRaCommandWithReply.GetReadyForIncomingData:
                    return commandReply.StartsWith(";RCMD=20,");

                case CyreRaCommandWithReply.ReportReceivedDataCount:
                    return commandReply.StartsWith(";RCMD=20,");

                case CyreRaCommandWithReply.ReportCuttingProgress:
                    return commandReply.StartsWith(";RCMD=13,");

                case CyreRaCommandWithReply.CheckMaterialLoadingStatus:
                    return commandReply.StartsWith("RCMD=36,");

                case CyreRaCommandWithReply.LoadMaterialWithButton:
                    return commandReply.StartsWith("RCMD=36,");

                case CyreRaCommandWithReply.LoadMaterialImmediately:
                    return commandReply.StartsWith("RCMD=36,");

                case CyreRaCommandWithReply.UnloadMaterialImmediately:
                    return commandReply.StartsWith("RCMD=36,");

                default:
                    return false;
            }
        }
    }
}
