using System;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.Sockets;
using Cyvarix.Crafting.Cutter.Detail;

namespace Cyvarix.Crafting.Cutter
{
    public static class CutterConnectionExtensions
    {
        public static async Task<(bool sent, CyreRaCommandResponse? response)> SendRecvCmd(this ICutterConnection connection, CyreRaCommand cmd, int? latency_ms = null, int? latency_wait_ms = null)
        {
            if (!await connection.SendBytes(cmd.FormCommand(),latency_ms))
            {
                return (false,null);
            }

            var bytes = await connection.RecvBytes(latency_wait_ms);
            if (bytes == null)
            {
                return (false,null);
            }

            var rslt = cmd.ParseResponse(bytes);
            if (!rslt.HasValue)
            {
                return (false, null);
            }

            return (true,rslt);
        }

        public static async Task<bool> SendAsciiText(this ICutterConnection connection, string text, int? timeoutInMilliseconds = null)
        {
            var textToSend = Encoding.ASCII.GetBytes(text);
            return await connection.SendBytes(textToSend, timeoutInMilliseconds);
        }

        public static async Task<string> RecvAsciiText(this ICutterConnection connection, int? timeoutInMilliseconds = null)
        {
            var recv = await connection.RecvBytes(timeoutInMilliseconds);
            if (recv == null) return "";
            return Encoding.ASCII.GetString(recv);
        }

        public static string DateTime()
        {
            return System.DateTime.Now.ToString("HH:mm:ss.fff") ?? "";
        }

        public static void MaybeLogException(this ICutterConnection cc, Func<string> makeInfo, Exception ex)
        {
            if (cc.Logger != null)
            {
                cc.Logger($"{DateTime()} {makeInfo()} failed with exception {ex}");
            }
        }

        public static void MaybeLog(this ICutterConnection cc, Func<string> makeInfo)
        {
            if (cc.Logger != null)
            {
                cc.Logger($"{DateTime()} {makeInfo()}");
            }
        }

        public static void InstallDefaultLoggerIfDebug(this ICutterConnection cc)
        {
#if DEBUG
            cc.Logger = s => Debug.Print(s);
#endif
        }
    }
}
