/*
 * Talks to a cutting machine over plain TCP using short ASCII commands, and handles Wi-Fi through
 * an IWifiConnector service taken from the MAUI app's services. Most commands open a new
 * connection for each call: SendBytesToTcpServer connects through CreateTcpClientOrTimeout, writes
 * once and may read one reply. SendCommandOverTCPIPAsyncWithReply maps an enum value to a command
 * string, and IsCommandReplyValid checks the reply prefix before callers cut out its
 * comma-separated fields. A large block goes through
 * SendTextBlockToCyreRaOverTCPIPAsyncAutoResume, which keeps one connection and the block in
 * static fields and starts a timer. The timer handler polls the received byte count every 2000 ms,
 * and after a stall it reconnects and resends the unsent tail. QueryCutterStatus combines the
 * received-count, status and progress queries into one MachineStatus snapshot.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace NetworkConnection
{
    /// <summary>
    /// Every method of this class is static, and the fields below are shared by all callers, so
    /// only one monitored block transfer can be tracked at a time.
    /// </summary>
    public class NetworkUtilities
    {
        /// <summary>
        /// -1 means no monitored transfer is running; otherwise it holds the byte length of the
        /// block being sent. The timer handler and the parameterless count query do nothing while
        /// it is -1.
        /// </summary>
        static int _total_data_length = -1;
        /// <summary>
        /// Highest received byte count reported so far for the current block; a poll counts as
        /// stalled when its count is not above this value.
        /// </summary>
        static int _received_data_length = 0;
        /// <summary>
        /// Whole text of the current block; when resuming, the unsent tail is cut from it at the
        /// last received count.
        /// </summary>
        static string _data_to_transfer = "";
        /// <summary>
        /// Number of consecutive polls without progress. A reconnect happens once this times 2000
        /// ms exceeds 10000 ms, which is the sixth stalled poll in a row (5 × 2000 = 10000 is not
        /// above the limit).
        /// </summary>
        static int _lostCycleCount = 0;
        /// <summary>
        /// Poll interval of the progress timer, and also the default connect timeout of
        /// CreateTcpClientOrTimeout.
        /// </summary>
        const int DateTransferProgressCheckDelayInMilliseconds = 2000;
        /// <summary>
        /// Null whenever no timer is running; StartTransferProgressTimer and
        /// StopTransferProgressTimer rely on that null check so neither one creates or disposes a
        /// timer twice.
        /// </summary>
        static System.Timers.Timer? _dataTransferProgressTimer = null;
        /// <summary>
        /// Gets each count that rose above the previous one; it is cleared at the start of each
        /// monitored block and only appended to afterwards.
        /// </summary>
        static List<int> _received_data_reporting = new List<int>();
        /// <summary>
        /// Left open after the block write so the timer can send count queries over this same
        /// connection; it is replaced on reconnect.
        /// </summary>
        static TcpClient? _clientDataTransfer = null;
        static NetworkStream? _nwStreamDataTransfer = null;
        /// <summary>
        /// Target remembered for reconnects and for the fallback query made on a new connection.
        /// </summary>
        static string _server_ip;
        static int _port_number = 8080;
        /// <summary>
        /// Also used as a slice length: Substring(9, Length - 10) keeps the text after a
        /// 9-character prefix and drops the final character.
        /// </summary>
        const int connectionBrokenThreshold = 10;
        /// <summary>
        /// Countdown in milliseconds, set to the estimated send time of a block; the timer handler
        /// lowers it by 2000 on each tick and skips polling until it reaches zero.
        /// </summary>
        static int _delayOnDataTransferCheckingInMS = 0;

        /// <summary>
        /// Races ConnectAsync against a delay. The client is returned only if the connect finished
        /// without error before the delay; a failed or slow connect gives null, so callers treat
        /// null as "unreachable".
        /// </summary>
        public static async Task<TcpClient?> CreateTcpClientOrTimeout(string serverIP, int portNumber, int receiveBufferSize = 16384, int constructorTimeoutInMilliseconds = DateTransferProgressCheckDelayInMilliseconds)
        {
            TcpClient client = new TcpClient();
            client.ReceiveBufferSize = receiveBufferSize;
            var makeTcpClientTask = client.ConnectAsync(serverIP, portNumber);
            // WhenAny returns when either task finishes, so this waits at most
            // constructorTimeoutInMilliseconds (2000 ms by default).
            await Task.WhenAny(makeTcpClientTask, Task.Delay(constructorTimeoutInMilliseconds));
            if (makeTcpClientTask.IsCompletedSuccessfully)
            {
                return client;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Opens a new connection, writes the bytes once and, if asked, makes one read bounded by
        /// the timeout. The first item is true once the write completed, even if the read then
        /// fails. The second is null when no reply was requested or the read timed out, and
        /// otherwise holds exactly the bytes of that single read. Exceptions are caught, and the
        /// connection is closed in every case.
        /// </summary>
        public static async Task<(bool, byte[]?)> SendBytesToTcpServer(string server_ip, int port_number, byte[] bytesToSend, bool shouldReceiveBytes, int receiveTimeoutInMilliseconds = 5000)
        {
            byte[]? bytesToReturn = null;
            int lengthToReturn = 0;
            bool sendWasOk = false;
            TcpClient? client = null;
            try
            {
                // A connect failure returns (false, null) before anything is written.
                client = await CreateTcpClientOrTimeout(server_ip, port_number);
                if (client == null)
                {
                    return (false, null);
                }
                NetworkStream nwStream = client.GetStream();
                await nwStream.WriteAsync(bytesToSend, 0, bytesToSend.Length);
                sendWasOk = true;
                if (shouldReceiveBytes == false)
                {
                    return (sendWasOk, null);
                }
                byte[] bytesToRead = new byte[client.ReceiveBufferSize];

                // Turns any read exception into a zero count, so a failed read gives an empty
                // array instead of an exception.
                async Task<int> ReadAsyncStreamOrZero()
                {
                    try
                    {
                        return await nwStream.ReadAsync(bytesToRead, 0, client.ReceiveBufferSize);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                // Only one read is made, so a reply that arrives in several chunks yields only the
                // first chunk.
                var bytesRead = Task.Run(ReadAsyncStreamOrZero);
                await Task.WhenAny(bytesRead, Task.Delay(receiveTimeoutInMilliseconds));
                 if (bytesRead.IsCompleted) 
                 {
                    if (bytesToReturn == null)
                    {
                        bytesToReturn = new byte[client.ReceiveBufferSize];
                    }
                    // lengthToReturn is still zero here, so the bytes are copied to the start of
                    // the buffer.
                    for (int i = 0; i < bytesRead.Result; i++)
                    {
                       bytesToReturn[lengthToReturn+i] = bytesToRead[i];
                    }
                    lengthToReturn += bytesRead.Result;
                 }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            finally
            {                
               if (client != null)
               {
                 client.Close();
               }
            }
            // Trims the buffer to the bytes actually read; for example, a 14-byte reply leaves a
            // 14-element array.
            if (bytesToReturn != null)
            {
                Array.Resize(ref bytesToReturn, lengthToReturn);
            }
            return (sendWasOk, bytesToReturn);
        }


        /// <summary>
        /// Writes text to a stream that is already open and reads one reply on it. Unlike
        /// SendBytesToTcpServer, write errors are not caught, so an IOException reaches the caller.
        /// The result is null when the timeout argument is null or the read times out, "" when the
        /// read fails, and otherwise the ASCII text of the single read.
        /// </summary>
        public static async Task<string?> SendTextToNetworkStreamObtainReply(
          NetworkStream nwStream, string textToSend, int ReceiveBufferSize, int? receiveTimeoutInMilliseconds = 5000)
        {
            string? textToReturn = null;
            // Each char is cast straight to a byte, keeping only its low 8 bits; for ASCII text
            // this gives the same bytes as ASCII encoding.
            byte[] bytesToSend = textToSend.ToCharArray().Select(p => (byte)p).ToArray();

            await nwStream.WriteAsync(bytesToSend, 0, bytesToSend.Length);
            if (receiveTimeoutInMilliseconds != null)
            {
                byte[] bytesToRead = new byte[ReceiveBufferSize];
                async Task<int> ReadAsyncStreamOrZero()
                {
                    try
                    {
                        return await nwStream.ReadAsync(bytesToRead, 0, ReceiveBufferSize);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                var bytesRead = Task.Run(ReadAsyncStreamOrZero);
                await Task.WhenAny(bytesRead, Task.Delay((int)receiveTimeoutInMilliseconds));
                 if (bytesRead.IsCompleted) 
                 {
                    if (textToReturn == null)
                    {
                        textToReturn = "";
                    }
                    textToReturn = textToReturn + System.Text.Encoding.ASCII.GetString(bytesToRead, 0, bytesRead.Result);
                 }
            }

            return textToReturn;
        }

        public enum MachineModel
        {
            Unknown,
            Model12Inch,
            Model24Inch,
        }

        /// <summary>
        /// Sends the "BD:37,&lt;mode&gt;;" command to port 8080 without waiting for a reply; the
        /// result only says whether the write completed.
        /// </summary>
        async static public Task<bool> SetMachineCuttingStartMode(string sendPltIP, MachineCuttingStartMode mode)
        {
            var command = GetMachineCuttingStartModeCommand(mode);
            var ip = sendPltIP;
            try
            {
              var sent = await SendBytesToTcpServer(ip, 8080, Encoding.ASCII.GetBytes(command), false);
              return sent.Item1;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds a status snapshot. When a byte count is given, it first asks how much the machine
        /// has received, and it queries run status and cutting progress only once that count
        /// reaches 100%. With no count, receivdDataPercentage stays 0, so an idle reply cannot set
        /// cuttingPercentage to 100.
        /// </summary>
        async static public Task<MachineStatus> QueryCutterStatus(string sendPltIP,  int transferDataByteCount = -1)
        {
            MachineStatus machineStatus = new MachineStatus();
            machineStatus.isResponding = false;
            machineStatus.isReceivingData = false;
            if (transferDataByteCount > 0)
            {
               int receivedByteCount = await QueryCyreRaMachineReceivedDataCountAsync(transferDataByteCount, sendPltIP, 8080);
               // -1 means no usable reply, so the snapshot is returned with both flags still
               // false.
               if (receivedByteCount == -1)
               {
                   return machineStatus;
               }
                machineStatus.isResponding = true;
                machineStatus.isReceivingData = true;
               // The count is capped at the block size so the percentage never goes above 100. The
               // division is integer division: for example, 2500 of 10000 bytes gives 25.
               if (receivedByteCount > transferDataByteCount)
               {
                   receivedByteCount = transferDataByteCount;
               }
               machineStatus.receivdDataPercentage = 100 * receivedByteCount / transferDataByteCount;
               if (machineStatus.receivdDataPercentage == 100)
               {
                   machineStatus.isReceivingData = false;
               }
            }
            // Still receiving means the status query is skipped and the snapshot only carries the
            // transfer percentage.
            if (!machineStatus.isReceivingData)
            { 
                const string ExpectedMachineStatusResponseIdle = "RCMD=10,0;";
                const string ExpectedMachineStatusResponseIdleWithErrorCode = "RCMD=10,0,"; //<err>
                const string ExpectedMachineStatusResponseBusy = "RCMD=10,1;";
                const string ExpectedMachineStatusResponsePaused = "RCMD=10,2;";
                string returnbz = await SendCommandOverTCPIPAsyncWithReply(sendPltIP, 8080, CyreRaCommandWithReply.FindMachineStatus);
                // An empty reply leaves isResponding as the transfer query set it, which can
                // already be true.
                if ((returnbz != null) && (returnbz != ""))
                {
                    machineStatus.isResponding = true;
                    // Idle matches either with or without the error-code suffix; because Contains
                    // is used, these strings may appear anywhere in the reply.
                    if (returnbz.Contains(ExpectedMachineStatusResponseIdle) || returnbz.Contains(ExpectedMachineStatusResponseIdleWithErrorCode))
                    {
                        if (machineStatus.receivdDataPercentage == 100)
                        {
                            machineStatus.cuttingPercentage = 100;
                        }
                    }
                    else
                    {
                        if (returnbz.Contains(ExpectedMachineStatusResponseBusy))
                        {
                            machineStatus.isCutting = true;
                            machineStatus.isCuttingPaused = false;
                        }
                        if (returnbz.Contains(ExpectedMachineStatusResponsePaused))
                        {
                            machineStatus.isCutting = true;
                            machineStatus.isCuttingPaused = true;
                        }
                        // Progress comes back as two counts; -1 in processedDataBytes means the
                        // reply could not be parsed.
                        var processedCuttingData = await QueryCyreRaMachineProcessedDataCountAsync(transferDataByteCount, sendPltIP, 8080);
                        if (processedCuttingData.processedDataBytes < 0)
                        {
                            machineStatus.isResponding = false;
                        }
                        // Zero processed bytes leaves cuttingPercentage unchanged. Otherwise it is
                        // processed × 100 / received: for example, 300 of 1200 gives 25, and
                        // isCutting is forced true while processed is below received.
                        if (processedCuttingData.processedDataBytes > 0)
                        {
                            if (processedCuttingData.processedDataBytes < processedCuttingData.recievedDataBytes)
                            {
                                machineStatus.isCutting = true;
                            }
                            machineStatus.cuttingPercentage = 
                                 100 * processedCuttingData.processedDataBytes / processedCuttingData.recievedDataBytes;
                        }
                    }
                    return machineStatus;
                }
            }
            return machineStatus;
        }

        public enum CyreRaCommandNoReply
        {
            PauseResume,
            Cancel,
            MoveToOrigin,
            Start,
            UpWiFi
        }
        
        /// <summary>
        /// Maps each enum value to a fixed ASCII command and sends it on a new connection without
        /// reading a reply. UpWiFi has no case, so it takes the default branch and returns false
        /// without sending anything.
        /// </summary>
        async static public Task<bool> SendCommandOverTCPIPAsyncNoReply(string server_ip, int port_number, CyreRaCommandNoReply cyreRaCommand)
        {
            string command = "";

            switch (cyreRaCommand)
            {
                case CyreRaCommandNoReply.PauseResume:
                {
                    command = "BD:100,7;";
                    break;
                }
                case CyreRaCommandNoReply.Cancel:
                {
                    command = "BD:100,6;";
                    break;
                }
                case CyreRaCommandNoReply.Start:
                {
                    command = "BD:100,17;";
                    break;
                }
                case CyreRaCommandNoReply.MoveToOrigin:
                {
                    command = "IN;U0,0;@;";
                    break;
                }
                default:
                {
                    return false;
                }
            }
            try
            {
              var sent = await SendBytesToTcpServer(server_ip, port_number, Encoding.ASCII.GetBytes(command), false);
              return sent.Item1;
             }
            catch (Exception)
            {
                return false;
            }
        }

        public enum CyreRaCommandWithReply
        {
            HardwareVersion,
            SoftwareVersion,
            MACAddress,
            FindMachineStatus,
            GetReadyForIncomingData,
            ReportReceivedDataCount,
            ReportCuttingProgress,
            CheckMaterialLoadingStatus,
            LoadMaterialWithButton,
            LoadMaterialImmediately,
            UnloadMaterialImmediately,
        }

        /// <summary>
        /// Maps the enum to a command, sends it on a new connection and returns the ASCII text of
        /// the single read. It returns "" for an unknown value, a failed connect, a read timeout or
        /// an exception. sendDataSize is only inserted into the two "BD:20" style commands.
        /// </summary>
        async static public Task<string> SendCommandOverTCPIPAsyncWithReply(string server_ip, int port_number, CyreRaCommandWithReply cyreRaCommand, int sendDataSize = 0)
        {
            string command = "";

            switch (cyreRaCommand)
            {
                case CyreRaCommandWithReply.HardwareVersion:
                {
                    command = "RHVER;";
                    break;
                }
                case CyreRaCommandWithReply.SoftwareVersion:
                {
                    command = "RSVER;";
                    break;
                }
                case CyreRaCommandWithReply.MACAddress:
                {
                    command = "GETMAC;";
                    break;
                }
                case CyreRaCommandWithReply.FindMachineStatus:
                {
                    command = "BD:10;";
                    break;
                }
                case CyreRaCommandWithReply.GetReadyForIncomingData:
                {
                    command = "BD:20," + sendDataSize.ToString() + ",1;";
                    break;
                }
                case CyreRaCommandWithReply.ReportReceivedDataCount:
                {
                    command = "wBD:20," + sendDataSize.ToString() + ",0;";
                    break;
                }
                case CyreRaCommandWithReply.ReportCuttingProgress:
                {
                    command = "BD:13;";
                    break;
                }
                case CyreRaCommandWithReply.CheckMaterialLoadingStatus:
                {
                    command = "BD:36;";
                    break;
                }
                case CyreRaCommandWithReply.LoadMaterialWithButton:
                {
                    command = "BD:36,0,0,0;";
                    break;
                }
                case CyreRaCommandWithReply.LoadMaterialImmediately:
                {
                    command = "BD:36,0,0,1;";
                    break;
                }
                case CyreRaCommandWithReply.UnloadMaterialImmediately:
                {
                    command = "BD:36,-10000,0;";
                    break;
                }
                default:
                {
                    return "";
                }
            }
            try
            {
                var sent = await SendBytesToTcpServer(server_ip, port_number, Encoding.ASCII.GetBytes(command), true);
                if (sent.Item2 != null)
                {
                    return Encoding.ASCII.GetString(sent.Item2);
                }
            }
            catch
            {
                return "";
            }
            return "";
        }
        /// <summary>
        /// Checks only the start of the reply against the prefix expected for each command. Null,
        /// an empty string or an unlisted enum value gives false. Some prefixes begin with ';' and
        /// others do not; the software version check accepts both forms.
        /// </summary>
        public static bool IsCommandReplyValid(string commandReply, CyreRaCommandWithReply cyreRaCommand)
        {
            if ((commandReply == null) || (commandReply.Length == 0))
            {
                return false;
            }
            switch (cyreRaCommand)
            {
                case CyreRaCommandWithReply.HardwareVersion:
                {
                    return commandReply.StartsWith("HVER=V");
                }
                case CyreRaCommandWithReply.SoftwareVersion:
                {
                    return commandReply.StartsWith("SVER=V") || commandReply.StartsWith(";SVER=V");
                }
                case CyreRaCommandWithReply.MACAddress:
                {
                    return commandReply.StartsWith("MAC=");
                }
                case CyreRaCommandWithReply.FindMachineStatus:
                {
                    return commandReply.StartsWith("RCMD=10,");
                }
                case CyreRaCommandWithReply.GetReadyForIncomingData:
                {
                    return commandReply.StartsWith(";RCMD=20,");
                }
                case CyreRaCommandWithReply.ReportReceivedDataCount:
                {
                    return commandReply.StartsWith(";RCMD=20,");
                }
                case CyreRaCommandWithReply.ReportCuttingProgress:
                {
                    return commandReply.StartsWith(";RCMD=13,");
                }
                case CyreRaCommandWithReply.CheckMaterialLoadingStatus:
                {
                    return commandReply.StartsWith("RCMD=36,");
                }
                case CyreRaCommandWithReply.LoadMaterialWithButton:
                {
                    return commandReply.StartsWith("RCMD=36,");
                }
                case CyreRaCommandWithReply.LoadMaterialImmediately:
                {
                    return commandReply.StartsWith("RCMD=36,");
                }
                case CyreRaCommandWithReply.UnloadMaterialImmediately:
                {
                    return commandReply.StartsWith("RCMD=36,");
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces each run of whitespace, together with one ';' directly before it, by a single
        /// space. For example, "PU0,0;\r\nPD1,1;" becomes "PU0,0 PD1,1;".
        /// </summary>
        static public string CleanUpPltData(string pltDataIn)
        {
            String pltData = pltDataIn;
            pltData = Regex.Replace(pltData, @"(;)?\s+", " ");
            return pltData;
        }


        /// <summary>
        /// Announces the size of the next block on a new connection and accepts only a valid reply
        /// whose first field is 0.
        /// </summary>
        public static async Task<bool> InformCyreRaOnComingData(string server_ip, int port_number, int incomingDataSize)
        {
            string returnMsg = await SendCommandOverTCPIPAsyncWithReply(server_ip, port_number, CyreRaCommandWithReply.GetReadyForIncomingData, incomingDataSize);
            if (IsCommandReplyValid(returnMsg,CyreRaCommandWithReply.GetReadyForIncomingData) == false) 
            {
                return false;
            }   
            // For ";RCMD=20,0,1234;" (16 chars) this takes Substring(9, 6) = "0,1234" and splits
            // it into two fields. int.Parse throws on a non-numeric field, and that exception is
            // not caught here.
            var retParams = returnMsg.Substring(9,returnMsg.Length - connectionBrokenThreshold).Split(',');
            if (retParams.Length != 2) 
            {
                return false;
            }
            var errorCode = int.Parse(retParams[0]);
            if (errorCode != 0)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Asks a new connection how many bytes of a block of pltDataSize bytes have arrived. The
        /// result is pltDataSize for the two exact "RCMD=10" replies, the first parsed field of a
        /// two-field reply, or -1 when the reply is empty or has another shape. The reply prefix is
        /// not validated before slicing.
        /// </summary>
        public static async Task<int> QueryCyreRaMachineReceivedDataCountAsync(int pltDataSize, string server_ip, int port_number)
        {
            string queryReceiveDataReply = await SendCommandOverTCPIPAsyncWithReply(server_ip, port_number, CyreRaCommandWithReply.ReportReceivedDataCount, pltDataSize);
            if (queryReceiveDataReply != "")
            {
                if ((queryReceiveDataReply == "RCMD=10,0;") || (queryReceiveDataReply == "RCMD=10,1;"))
                {
                    return pltDataSize;
                }
                var retParams = queryReceiveDataReply.Substring(9,queryReceiveDataReply.Length - connectionBrokenThreshold).Split(',');
                if (retParams.Length == 2) 
                {
                    return int.Parse(retParams[0]);
                }
            }
            return -1;
        }
        public enum MachineCuttingStartMode : int
        {
            AutoStartWhileRecievingData = 0,
            AutoStartAfterRecievingData = 1,
            ManualStartAfterRecievingData = 2
        }

        /// <summary>
        /// Any value outside the three listed modes gives "", and that empty string is then sent
        /// as-is.
        /// </summary>
        static string GetMachineCuttingStartModeCommand(MachineCuttingStartMode mode)
        {
            switch (mode)
            {
                case MachineCuttingStartMode.AutoStartWhileRecievingData:
                {
                    return "BD:37,0;";
                }
                case MachineCuttingStartMode.AutoStartAfterRecievingData:
                {
                    return "BD:37,1;";
                }
                case MachineCuttingStartMode.ManualStartAfterRecievingData:
                {
                    return "BD:37,2;";
                }

            }
            return "";
        }

        /// <summary>
        /// Sends the count query over the connection kept open for the current block, so it must
        /// only run after SendTextBlockToCyreRaOverTCPIPAsyncAutoResume has set the stream and
        /// client. It returns -1 when no transfer is active or no valid two-field reply is
        /// obtained.
        /// </summary>
        async static Task<int> QueryCyreRaMachineReceivedDataCountAsync() 
        {
            if (_total_data_length != -1)
            {
                string queryReceiveDataReply = "";
                string queryReceiveDataCommand = "wBD:20,"+_total_data_length.ToString()+",0;";

                try
                {
                   // The ?? turns a timed-out read (null) into "", which fails the validity check
                   // below and gives -1.
                   queryReceiveDataReply = await SendTextToNetworkStreamObtainReply(_nwStreamDataTransfer, queryReceiveDataCommand, _clientDataTransfer.ReceiveBufferSize) ?? "";
                }
                catch(System.IO.IOException ex)
                {
                    ex.ToString();
                    // On a broken stream, the timer is stopped before the fallback query on a new
                    // connection so that ticks do not pile up during it. It is restarted only if
                    // that query gets a valid reply; otherwise it stays stopped.
                    StopTransferProgressTimer();
                    queryReceiveDataReply = await SendCommandOverTCPIPAsyncWithReply(_server_ip, _port_number, CyreRaCommandWithReply.ReportReceivedDataCount, _total_data_length);
                    if (IsCommandReplyValid(queryReceiveDataReply,CyreRaCommandWithReply.ReportReceivedDataCount)) 
                    {
                        StartTransferProgressTimer();
                        var retParams = queryReceiveDataReply.Substring(9,queryReceiveDataReply.Length - connectionBrokenThreshold).Split(',');
                        if (retParams.Length == 2) 
                        {
                            return int.Parse(retParams[0]);
                        }
                    }
                }
                if (IsCommandReplyValid(queryReceiveDataReply,CyreRaCommandWithReply.ReportReceivedDataCount)) 
                {
                    var retParams = queryReceiveDataReply.Substring(9,queryReceiveDataReply.Length - connectionBrokenThreshold).Split(',');
                    if (retParams.Length == 2) 
                    {
                        return int.Parse(retParams[0]);
                    }
                }

            }
            return -1;
        }
        /// <summary>
        /// Unhooks the handler, stops and disposes the timer, then sets the field to null so a
        /// later start can create a new one; calling it with no timer does nothing.
        /// </summary>
        static void StopTransferProgressTimer()
        {
            if (_dataTransferProgressTimer != null)
            {
                _dataTransferProgressTimer.Elapsed -= OnDataTransferProgressTimerElapsed;
                _dataTransferProgressTimer.Stop();
                _dataTransferProgressTimer.Dispose();
                _dataTransferProgressTimer = null;
            }
        }
        /// <summary>
        /// Creates a timer only when none exists, so a second call while one is running has no
        /// effect; Enabled = true starts the 2000 ms ticks.
        /// </summary>
        static void StartTransferProgressTimer()
        {
            if (_dataTransferProgressTimer == null)
            {
                _dataTransferProgressTimer = new System.Timers.Timer(DateTransferProgressCheckDelayInMilliseconds);
                _dataTransferProgressTimer.Elapsed += OnDataTransferProgressTimerElapsed;
                _dataTransferProgressTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Both counts start at -1, which callers read as "no parsed reply".
        /// </summary>
        private class ProcessedCuttingData
        {
            public int processedDataBytes = -1;
            public int recievedDataBytes = -1;
        }
        // if the processedDataBytes and recievedDataBytes are the same, it means the machine has finished cutting.
        async static Task<ProcessedCuttingData> QueryCyreRaMachineProcessedDataCountAsync(int pltDataSize, string server_ip, int port_number)
        {
            // pltDataSize is not used; the progress command is sent with a size of 0.
            ProcessedCuttingData processedCuttingData = new ProcessedCuttingData();
            string queryCuttingProgressReply = await SendCommandOverTCPIPAsyncWithReply(server_ip, port_number, CyreRaCommandWithReply.ReportCuttingProgress, 0);
            if (queryCuttingProgressReply != "")
            {
                // The command sent is "BD:13;" and the validity check for this command expects
                // ";RCMD=13,", but only a reply starting "RCMD=13," is parsed here; any other
                // reply leaves both counts at -1.
                if (queryCuttingProgressReply.StartsWith("RCMD=13,"))
                {
                    // "RCMD=13," is 8 characters. For "RCMD=13,300,1200;" (17 chars), Substring(8,
                    // 8) gives "300,1200", which is processed 300 and received 1200.
                    var retParams = queryCuttingProgressReply.Substring(8,queryCuttingProgressReply.Length - 9).Split(',');
                    if (retParams.Length == 2) 
                    {
                        processedCuttingData.processedDataBytes = int.Parse(retParams[0]);
                        processedCuttingData.recievedDataBytes = int.Parse(retParams[1]);
                        return processedCuttingData;
                    }
                }
            }
            return processedCuttingData;
        }
        /// <summary>
        /// A snapshot filled by QueryCutterStatus. The methods below derive UI decisions from its
        /// flags alone and make no network calls.
        /// </summary>
        public class MachineStatus
        {
            public bool isResponding;
            public bool isReceivingData;
            public int receivdDataPercentage;
            public bool isCutting;
            public bool isCuttingPaused;
            public int cuttingPercentage;
            /// <summary>
            /// True only when the machine answered, no transfer is below 100%, and it is not
            /// cutting; a paused job still counts as cutting.
            /// </summary>
            public bool IsIdleAndHasFinishedSendAndCut()
            {
                if (this.isResponding == false)
                {
                    return false;
                }
                if (IsTransferringData()) 
                {
                    return false; 
                }
                if (this.isCutting == true)
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Receiving with the percentage not yet at 100 counts as transferring.
            /// </summary>
            public bool IsTransferringData()
            {
                if (this.isReceivingData == false)
                {
                    return false;
                }
                if (this.receivdDataPercentage == 100)
                {
                    return false;
                }
                return true; 
            }
            /// <summary>
            /// Pause needs a cut in progress that is not already paused, and resume needs a paused
            /// one, so at most one of the two is true.
            /// </summary>
            public bool CanPause()
            {
               if (this.isCutting == false)
               {
                   return false;
               }
               if (this.isCuttingPaused == true)
               {
                   return false;
               }
               return true; 
            }
            public bool CanResume()
            {
               if (this.isCutting == false)
               {
                   return false;
               }
               if (this.isCuttingPaused == false)
               {
                   return false;
               }
               return true; 
            }

            public bool CanCancel()
            {
               if (this.isCutting == false)
               {
                   return false;
               }
               return true; 
            }
        }

        /// <summary>
        /// Runs on a timer thread every 2000 ms and posts the real work to the MAUI main thread.
        /// There, an async lambda polls the received count and either records progress, reconnects
        /// and resends after a stall, or ends monitoring when the whole block has arrived.
        /// </summary>
        static void OnDataTransferProgressTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
    	        // Holds off polling for the estimated send time. For example, a 10000-byte block
    	        // gives 6000 ms, which becomes 4000 and then 2000 on the first two ticks (both
    	        // skipped) and 0 on the third, when polling starts.
    	        if (_delayOnDataTransferCheckingInMS > 0)	
    	        {	
    	            _delayOnDataTransferCheckingInMS -= NetworkUtilities.DateTransferProgressCheckDelayInMilliseconds;	
    	 		    if (_delayOnDataTransferCheckingInMS > 0)	
    		        {	
    				    return;	
    		        }	 
    	            if (_delayOnDataTransferCheckingInMS < 0)	
    		        {	
    				    _delayOnDataTransferCheckingInMS = 0;	
    		        }	 
    	        }	
                // A stream that can no longer be written ends monitoring without closing the
                // client.
                if (_nwStreamDataTransfer.CanWrite == false)
                {
                    StopTransferProgressTimer();
                    return;
                }
                if (_total_data_length != -1)
                {
                 int received_bytes_count = await QueryCyreRaMachineReceivedDataCountAsync();
                 if(received_bytes_count != -1)
                 {
                  if (received_bytes_count < _total_data_length)
                  {
                     // Progress resets the stall counter and records the new count.
                     if (received_bytes_count > _received_data_length)
                     {
                        _lostCycleCount = 0;
                        _received_data_reporting.Add(received_bytes_count);
                        _received_data_length = received_bytes_count;
                     }
                    else 
                    {
                        _lostCycleCount ++;
                        if (_lostCycleCount * DateTransferProgressCheckDelayInMilliseconds > 10000)
                        {
                           _clientDataTransfer?.Close();
                           // After a stall of more than 10 s, the old connection is closed and a
                           // new one is opened. If that fails, the stall counter is not reset, so
                           // the next tick tries again.
                           _clientDataTransfer = await CreateTcpClientOrTimeout(_server_ip, _port_number);
                           if (_clientDataTransfer != null)
                           {
                             _nwStreamDataTransfer = _clientDataTransfer.GetStream();
                             // The timer is stopped before resuming because
                             // SendTextBlockToCyreRaOverTCPIPAsyncAutoResume only creates a new
                             // timer when none exists.
                             StopTransferProgressTimer();
                             if (received_bytes_count != -1)
                             {
                                if (received_bytes_count >= _total_data_length)
                               {
                                _received_data_length = received_bytes_count;
                                  _total_data_length = -1;
                                  _received_data_length = 0;
                               }
                              else
                              {
                                // The block was ASCII-encoded, with one byte per char, so the
                                // received byte count is also the char index where the unsent tail
                                // starts. The resend makes that tail the new block, and later
                                // counts are measured against it.
                                string newPlt = _data_to_transfer.Substring(received_bytes_count);
                                await SendTextBlockToCyreRaOverTCPIPAsyncAutoResume(_server_ip, _port_number,newPlt);
                                return;
                              }
                             }
                           }
                        }
                        
                       // Keeps the latest count even when it did not rise.
                       _received_data_length = received_bytes_count;
                     }
                  }
                  else // all data sent. Stop the timer.
                  {
                    // The whole block has arrived: stop polling, close the kept connection, and
                    // clear the totals so the handler and count query become inactive.
                    _received_data_length = received_bytes_count;
                    StopTransferProgressTimer();
                    _clientDataTransfer?.Close();
                    _total_data_length = -1;
                    _received_data_length = 0;
                  }
                }
             }
            }
            );
        }
        /// <summary>
        /// Integer estimate of 4000 ms plus 1 ms per 5 bytes; for example, 10000 bytes gives 4000 +
        /// 2000 = 6000 ms.
        /// </summary>
        public static int EstimateDataTransferringTimeInMilliSeconds(int dataLength)
        {
            return 4000 + dataLength / 5;
        }
        /// <summary>
        /// Sends a whole block over one kept connection. First it announces the byte length with
        /// "BD:20,&lt;n&gt;,1;" on that connection, then writes the block only if the announcement
        /// reply is valid. It returns false only when the connect fails; an invalid reply or a
        /// caught exception still returns true.
        /// </summary>
        async static public Task<bool> SendTextBlockToCyreRaOverTCPIPAsyncAutoResume(string server_ip, int port_number, string pltData)
        {
            try {
            _clientDataTransfer = await CreateTcpClientOrTimeout(server_ip, port_number);
            if (_clientDataTransfer != null)
            {
              _nwStreamDataTransfer = _clientDataTransfer.GetStream();

              var pltdataByteArray = Encoding.ASCII.GetBytes(pltData);
              var InColingDataCommand = "BD:20,"+pltdataByteArray.Length+",1;";
              // The announcement goes over the same stream that then carries the block, and the ??
              // maps a timeout to "", which is not a valid reply.
              string ret3 = await SendTextToNetworkStreamObtainReply(_nwStreamDataTransfer, InColingDataCommand, _clientDataTransfer.ReceiveBufferSize) ?? "";
              
              if (NetworkUtilities.IsCommandReplyValid(ret3,CyreRaCommandWithReply.GetReadyForIncomingData))
              {
                 var timeToSendWholeDataInMilliseconds = NetworkUtilities.EstimateDataTransferringTimeInMilliSeconds(pltdataByteArray.Length);
                 // A block whose estimate is under one poll interval is written without
                 // monitoring, and its connection stays open.
                 if (timeToSendWholeDataInMilliseconds < DateTransferProgressCheckDelayInMilliseconds)
                 {
                    await _nwStreamDataTransfer.WriteAsync(pltdataByteArray, 0, pltdataByteArray.Length);
                 }
                 else
                 {
                    // All shared transfer state is set before the timer starts, because the
                    // handler reads these fields on its first tick.
                    _delayOnDataTransferCheckingInMS = timeToSendWholeDataInMilliseconds;
                    _total_data_length = pltdataByteArray.Length;
                    _received_data_length = 0;
                    _received_data_reporting.Clear();
                    _data_to_transfer = pltData;
                    _lostCycleCount = 0;
                    _server_ip  = server_ip;
                    _port_number = port_number;
                    StartTransferProgressTimer();
                    // A blocking Write is made after the timer starts, so monitoring and the
                    // initial delay countdown cover the time this write takes.
                    _nwStreamDataTransfer.Write(pltdataByteArray, 0, pltdataByteArray.Length);
                 }
              }
            }
            else
            {
              return false;
            }
        }
        catch (Exception ex)
           {
              ex.ToString();
              // On any failure the kept connection is closed, but the shared transfer fields and
              // any running timer are left as they were.
              _clientDataTransfer?.Close();
           }
              return true;
              
        }

        /// <summary>
        /// Resolves IWifiConnector from the current MAUI app's services on each call; a missing
        /// service gives false instead of an exception.
        /// </summary>
        public async static Task<bool> ConnectWifi(string ssid, string password)
        {
            var wifiConnector = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>();
            return wifiConnector != null && await wifiConnector.ConnectToWifi(ssid, password);
        }

        public async static Task<bool> IsDeviceOnDesiredNetworkAsync(string ssid)
        {
            var wifiConnector = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>();
            return wifiConnector != null && await wifiConnector.IsDeviceOnDesiredNetworkAsync(ssid);
        }

        /// <summary>
        /// Does nothing when no IWifiConnector is registered.
        /// </summary>
        public static void ReleaseNetworkBinding()
        {
            var wifiConnector = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>();
            wifiConnector?.ReleaseNetworkBinding();
        }

        /// <summary>
        /// Passes true to GetAvailableNetworksAsync and returns its list unchanged; no null check
        /// is made on the resolved service.
        /// </summary>
        public async static Task<IEnumerable<string>> GetAvailableWiFiNetworksAsync2GHzOnly()
        {
            var wifiConnector = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>();
            return await wifiConnector.GetAvailableNetworksAsync(true);
        }

        public async static Task<IEnumerable<string>> GetConnectedWiFiSSIDsAsync()
        {
            var wifiConnector = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>();
            return await wifiConnector.GetConnectedSSIDsAsync();
        }

        /// <summary>
        /// Builds a string where each comma becomes "\," and each non-ASCII char is replaced by its
        /// UTF-8 bytes, one char per byte with a value from 0x80 to 0xFF. ASCII chars are copied as
        /// they are, and a lone low surrogate throws.
        /// </summary>
        public static string GetEscapedSSID(string ssid)
        {
            string escapedSSID = "";
            // Packs a code point into four UTF-8 bytes: bits 18-20 go under 11110xxx, then three
            // groups of 6 bits each go under 10xxxxxx. For example, U+1F600 gives F0 9F 98 80.
            byte[] Utf10000ToUtf8(UInt32 utf32Value)
            {
                // assuming utf32Value requires 4 bytes for utf-8 encoding
                // get final utf8 byte values
                UInt32 byte10Value = 0b_00000000_00011100_00000000_00000000;
                UInt32 byte11Value = 0b_00000000_00000011_11110000_00000000;
                UInt32 byte12Value = 0b_00000000_00000000_00001111_11000000;
                UInt32 byte13Value = 0b_00000000_00000000_00000000_00111111;

                UInt32 utf000 = 0b_11110000;
                UInt32 utf100 = 0b_10000000;
                UInt32 thdByteValue = (utf32Value & byte10Value) >> 18 | utf000;
                UInt32 sndByteValue = (utf32Value & byte11Value) >> 12 | utf100;
                UInt32 fstByteValue = (utf32Value & byte12Value) >> 06 | utf100;
                UInt32 zroByteValue = (utf32Value & byte13Value) | utf100;

                return new byte[] { (byte)thdByteValue, (byte)sndByteValue, (byte)fstByteValue, (byte)zroByteValue };
            }
            for (int i = 0; i < ssid.Length; i++)
            {
                char character = ssid[i];
                if (character == ',')
                {
                    escapedSSID = escapedSSID + "\\,";
                }
                else if ('\ud800' <= character && character <= '\udbff')
                {
                    char low = ssid[i + 1];
                    i++;
                    byte[] asUtf8 = Utf10000ToUtf8((UInt32)Char.ConvertToUtf32(character, low));

                    foreach(byte utf8 in asUtf8)
                    {
                        escapedSSID = escapedSSID + (char)utf8;
                    }
                }
                else if ('\udc00' <= character && character <= '\udfff')
                {
                    throw new Exception("Unexpected unicode low-surrogate pair");
                }
                else if ((int)character >= 0x80) // convert to UTF8 below 0x01FFFF
                {
                    // Chars from 0x80 up to the surrogate range use the library encoder; for
                    // example, 'é' (U+00E9) becomes the two chars 0xC3 0xA9.
                    byte[] utf8chars = Encoding.UTF8.GetBytes(character + "");
                    foreach (byte utf8 in utf8chars)
                    {
                        escapedSSID = escapedSSID + (char)utf8;
                    }
                }
                else
                {
                    escapedSSID = escapedSSID + character;
                }
            }
            return escapedSSID;
        }
        /// <summary>
        /// Null gives ""; otherwise only commas are escaped as "\," and every other char is copied
        /// unchanged, with no UTF-8 conversion.
        /// </summary>
        public static string GetEscapedPassword(string? password)
        {
            if (password == null)
            {
                return "";
            }
            string escapedPassword = "";
            foreach (Char character in password)
            {
                if (character == ',')
                {
                    escapedPassword = escapedPassword + "\\,";
                }
                else
                {
                    escapedPassword = escapedPassword + character;
                }
            }
            return escapedPassword;
        }
    }
}
