/*
 * Adds helpers over any ICutterConnection. One sends a command's formed bytes, reads one reply and
 * parses it. Others wrap ASCII text send and receive. The logging helpers add a timestamp and
 * build their message only when a Logger is set.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace EmbroideryApp.Cutter
{
    public static class CutterConnectionExtensions
    {
        /// <summary>
        /// Any failed step ends the exchange with (false, null): a failed send, a null receive or a
        /// null parse. True therefore always comes with a non-null response.
        /// </summary>
        public static async Task<(bool, CyreRaCommandResponse?)> SendRecvCmd(this ICutterConnection connection, CyreRaCommand cmd, int sendTimeoutInMs, int recvTimeoutInMs)
        {
            if (!await connection.SendBytes(cmd.FormCommand(), sendTimeoutInMs))
            {
                return (false, null);
            }

            var bytes = await connection.RecvBytes(recvTimeoutInMs);
            if (bytes == null)
            {
                return (false, null);
            }

            var result = cmd.ParseResponse(bytes);
            if (result == null)
            {
                return (false, null);
            }

            return (true, result);
        }
        public static async Task<bool> SendAsciiText(this ICutterConnection connection, string text, int? timeoutInMilliseconds = null)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(text);
            return await connection.SendBytes(bytes, timeoutInMilliseconds);
        }
        /// <summary>
        /// A null receive becomes an empty string, so callers see "" rather than null.
        /// </summary>
        public static async Task<string> RecvAsciiText(this ICutterConnection connection, int? timeoutInMilliseconds = null)
        {
            var bytes = await connection.RecvBytes(timeoutInMilliseconds);
            return bytes == null
                ? ""
                : System.Text.Encoding.ASCII.GetString(bytes);
        }
        /// <summary>
        /// Local time of day with milliseconds, for example 14:03:07.125, used to prefix log lines.
        /// </summary>
        public static string DateTime()
        {
            return System.DateTime.Now.ToString("HH:mm:ss.fff") ?? "";
        }
        /// <summary>
        /// makeInfo is evaluated only when Logger is non-null, because the null-conditional call
        /// skips evaluating its argument.
        /// </summary>
        public static void MaybeLogException(this ICutterConnection cc, Func<string> makeInfo, Exception ex)
        {
            cc.Logger?.Invoke(String.Format("{0} {1} failed with exception {2}", DateTime(), makeInfo(), ex));
        }
        public static void MaybeLog(this ICutterConnection cc, Func<string> makeInfo)
        {
            cc.Logger?.Invoke(DateTime() + " " + makeInfo());
        }
        public static void InstallDefaultLoggerIfDebug(this ICutterConnection cc)
        {
        }
    }
}
