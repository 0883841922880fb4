/*
 * Talks to a cutter over USB through native IOKitExt functions linked into the app. UsbMac begins
 * a device enumeration by vendor and product id and keeps the token and device pointer it gets
 * back. It wraps sending, and send-then-read, as managed calls, and returns each reply as
 * key/value pairs: always "status", and "result" on success. CutterConnectionUSB adapts this to
 * ICutterConnection. It opens the device and probes it before handing out a connection, turns the
 * "result" text back into bytes, and releases the enumeration on Close or Dispose. Calls must run
 * in the order GetToken, OpenUsbDevice, send and read, SendCloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EmbroideryApp.Cutter;


namespace EmbroideryApp.macOs.Services
{
    /// <summary>
    /// Uses _isOpen as an int so Interlocked can switch it between 0 and 1 atomically; Close
    /// therefore sends the close command at most once.
    /// </summary>
    internal class CutterConnectionUSB
        : ICutterConnection, IDisposable
    {
        private IUsbMac _usbMac;
        private int _isOpen;

        /// <summary>
        /// Returns null when usbMac is null, the device does not open, the probe fails or anything
        /// throws; otherwise it returns an open connection.
        /// </summary>
        public static async Task<ICutterConnection> CreateIfUsbIsAvailable(
            IUsbMac usbMac)
        {
            try
            {
                if (usbMac == null)
                    return null;

                var result = new CutterConnectionUSB()
                {
                    _usbMac = usbMac,
                };

                var (isOpen, _) = await result.Open();
                if (!isOpen)
                    return null;
                // Marked open before probing so a later Close releases the device.
                Interlocked.Exchange(ref result._isOpen, 1);

                var cmd = new CyreRaCommand_RSVER();
                // The outcome of this first exchange is discarded; only the second exchange of the
                // same command decides success.
                await result.SendRecvCmd(
                    cmd,
                    250, 250);

                var (success, bytes) = await result.SendRecvCmd(
                    cmd,
                    250, 250);

                if (!success)
                    return null;
                return result;
            }
            catch
            {
                return null;
            }
        }

        Action<string> ICutterConnection.Logger { get; set; }
        /// <summary>
        /// These three report true whenever a UsbMac is set, independent of _isOpen.
        /// </summary>
        bool ICutterConnection.IsValidAndOpen => _usbMac != null;
        bool ICutterConnection.CanWrite => _usbMac != null;
        bool ICutterConnection.CanRead => _usbMac != null;

        /// <summary>
        /// async void: the caller resumes before SendCloseCommand finishes, and the exchange to 0
        /// lets only the first call reach it.
        /// </summary>
        async void ICutterConnection.Close()
        {
            if (Interlocked.Exchange(ref _isOpen, 0) == 1 && _usbMac != null)
            {
                await _usbMac.SendCloseCommand();
            }

        }

        private string usb_connection_token => "usb_connection_token";

        /// <summary>
        /// Gets an enumeration token, then opens the next device for it; on failure the token comes
        /// back as an empty string.
        /// </summary>
        private async Task<(bool success, string token)> Open()
        {
            var token = await _usbMac.GetToken();
            var open = await _usbMac.OpenUsbDevice(token);
            // bring up the usb connection here...
            if (!open)
                return (false, "");
            return (true, token.ToString());
        }

        async Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
        {
            timeoutInMilliseconds = 6000;
            this.MaybeLog(() => $"RecvBytes...");
            // A reply is accepted only with status "true" and a "result" key; every other case
            // logs and yields null.
            var response = await _usbMac.ReadCommand();
            if (response == null)
            {
                this.MaybeLog(() => $"RecvBytes - response = null");
                return null;
            }
            var response_result = response.Find("status");
            if (!response_result.Item1)
            {
                this.MaybeLog(() => $"RecvBytes - missing 'result' key");
                return null;
            }

            if (response_result.Item2 != "true")
            {
                this.MaybeLog(() => $"RecvBytes - result != 'ok'... {response_result.Item2}");
                return null;
            }

            var result = response.Find("result");
            if (!result.Item1)
            {
                this.MaybeLog(() => $"RecvBytes - missing expected key");
                return null;
            }
            // The base64 round trip only yields the single-byte (Latin-1) bytes of the reply string.
            var buffer_base64 = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding(28591).GetBytes(result.Item2));
            var buffer = System.Convert.FromBase64String(buffer_base64);
            return buffer;
        }

        async Task<bool> ICutterConnection.SendBytes(byte[] bytes, int? timeoutInMilliseconds)
        {
            this.MaybeLog(() => $"SendBytes...");
            // The result is UsbMac's send result, true only when the native send returned 0.
            return await _usbMac.SendCommand(bytes);
        }
        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// Calls Close for both explicit disposal and finalization; _disposedValue limits this to
        /// the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                (this as ICutterConnection)?.Close();
                _disposedValue = true;
            }
        }

        ~CutterConnectionUSB()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running Dispose again after an explicit dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    public interface IUsbMac
    {
        Task<bool> OpenUsbDevice(int token);
        Task<int> GetToken();
        Task<bool> SendCommand(byte[] value);
        Task<ICollection<(string key, string value)>> ReadCommand();

        Task<bool> SendCloseCommand();
    }

    /// <summary>
    /// Keeps the enumeration token and current device pointer between calls; every native call uses
    /// them.
    /// </summary>
    public class UsbMac : IUsbMac
    {
        private int _token = 0;
        private IntPtr _usbDevicePointer = IntPtr.Zero;

        public Task<bool> OpenUsbDevice(int token)
        {
            // Takes the next device from the enumeration; IntPtr.Zero means no device and is
            // reported as false.
            _usbDevicePointer = IOKitExtEnumDeviceGetNext(token);
            return Task.FromResult(_usbDevicePointer != IntPtr.Zero);
        }

        public Task<int> GetToken()
        {
             // The token is stored so SendCloseCommand can end the same enumeration.
             _token = IOKitExtEnumDeviceBegin(1155, 22352);
            return Task.FromResult(_token);
        }

        public async Task<ICollection<(string key, string value)>> ReadCommand()
        {
            // Replies are read into a 256-byte native buffer followed by one zero byte, which is
            // always freed in the finally block.
            const int maxBuffSize = 0x100;
            IntPtr readBuffer = Marshal.AllocHGlobal(maxBuffSize + 1);

            try
            {
                // The zero byte at index 256 makes sure IndexOf below always finds a terminator,
                // even for a full 256-byte reply.
                Marshal.WriteByte(readBuffer, maxBuffSize, 0);
                // Sends no data (null pointer, length 0) and reads up to 256 bytes; a negative
                // result is treated as failure.
                int result = IOKitExtSendAndRead(_usbDevicePointer, IntPtr.Zero, (uint)0, readBuffer, (uint)maxBuffSize);
                // "status" is always the first entry, so Find sees it before "result".
                var list = new List<(string, string)>()
                {
                    ("status", result >= 0? 
                        "true" : "false")
                };
                if (result >= 0)
                {
                    try
                    {
                        // The reply is read from the buffer up to the first null byte (the one
                        // written after it at the latest), one character per byte.
                        var bytes = new byte[maxBuffSize + 1];
                        Marshal.Copy(readBuffer, bytes, 0, bytes.Length);
                        // Example: bytes 0x31, 0x30, 0x00 give "10"; anything after the first zero
                        // byte is dropped.
                        string data = System.Text.Encoding.GetEncoding(28591).GetString(bytes, 0, Array.IndexOf(bytes, (byte)0));
                        list.Add(("result", data));
                    }
                    catch
                    {
                        System.Console.WriteLine($"Error: {result}");
                    }
                }
                else
                {
                    System.Console.WriteLine($"Error: {result}");
                }
                // The native read already ran synchronously on the caller's thread; the list is
                // returned as a completed result.
                return await Task.FromResult(list);
            }
            finally
            {
                Marshal.FreeHGlobal(readBuffer);
            }
        }

        /// <summary>
        /// Copies the bytes into native memory and runs the blocking send on the thread pool;
        /// success here means a result of exactly 0.
        /// </summary>
        async Task<bool> IUsbMac.SendCommand(byte[] value)
        {
            IntPtr buffer = Marshal.AllocHGlobal(value.Length);

            if (buffer == IntPtr.Zero)
            {
                return false; // Failed to allocate memory
            }

            try
            {
                Marshal.Copy(value, 0, buffer, value.Length);

                // Call the native function to send the data
                int result = await Task.Run(() => 
                IOKitExtSend(_usbDevicePointer, buffer, (uint)value.Length));

                return result == 0;
            }
            finally
            {
                // Free the allocated memory
                Marshal.FreeHGlobal(buffer);
            }
        }
        Task<bool> IUsbMac.SendCloseCommand()
        {
            if (_token >= 0)
            {
                // Ends the enumeration begun by GetToken.
                IOKitExtEnumDeviceCleanup(_token);
            }
            var pointer = _usbDevicePointer == null ? IntPtr.Zero : _usbDevicePointer;
            // Releases the device item taken by OpenUsbDevice; the method always reports true.
            IOKitExtEnumItemRelease(pointer);

            // Send a close command
            return Task.FromResult(true);
        }
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IOKitExtEnumDeviceBegin(int idVendor, int idProduct);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr IOKitExtEnumDeviceGetNext(int token);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void IOKitExtEnumItemRelease(IntPtr usbDevice);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void IOKitExtEnumDeviceCleanup(int token);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IOKitExtSend(IntPtr usbDevice, IntPtr data, uint length);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IOKitExtSendAndRead(IntPtr usbDevice, IntPtr data,
            uint length, IntPtr readBuffer, uint maxReadBufferSize);

        /// <summary>
        /// "__Internal" makes P/Invoke look up these functions in the app's own executable, not in
        /// a separate library.
        /// </summary>
        private const string LIB = "__Internal";
    }

    static class CollectionExt
    {
        /// <summary>
        /// Returns the value of the first pair whose key matches, or (false, null) for a null
        /// collection or no match; for example [("status","true"),("result","X")] with "result"
        /// gives (true, "X").
        /// </summary>
        internal static (bool, string) Find(
            this ICollection<(string key, string value)> collection, string needle)
        {
            if (collection == null)
                return (false, null);
            foreach (var element in collection)
            {
                var (k, v) = element;
                // Keys are compared with ordinal, case-sensitive string equality.
                if (k == needle)
                {
                    return (true, v);
                }
            }
            return (false, null);
        }
    }
}
