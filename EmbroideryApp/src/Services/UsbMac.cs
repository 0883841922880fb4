/*
 * Calls native IOKit extension functions, bound through "__Internal" into the app binary, to talk
 * to the USB device with vendor 0x483 and product 0x5750. GetToken starts an enumeration and
 * stores its token. OpenUsbDevice then takes the next device from that token and stores its
 * pointer, so GetToken must run first. SendCommand copies managed bytes into unmanaged memory and
 * sends them. ReadCommand reads up to 256 bytes and reports a "status" pair plus, on success, a
 * "result" pair. SendCloseCommand ends the enumeration and releases the device pointer.
 */
using System.Runtime.InteropServices;

namespace EmbroideryApp.Services;

public class UsbMac : IUsbMac {

    internal const string IOKitDylib = "/System/Library/Frameworks/IOKit.framework/IOKit";

    [DllImport(IOKitDylib, CharSet = CharSet.Ansi)]
    internal static extern IntPtr IOServiceMatching(string name);

    [DllImport("__Internal")]
    internal static extern int IOKitExtEnumDeviceBegin(int idVendor, int idProduct);

    [DllImport("__Internal")]
    internal static extern IntPtr IOKitExtEnumDeviceGetNext(int token);

    [DllImport("__Internal")]
    internal static extern void IOKitExtEnumItemRelease(IntPtr usbDevice);

    [DllImport("__Internal")]
    internal static extern void IOKitExtEnumDeviceCleanup(int token);

    [DllImport("__Internal")]
    internal static extern int IOKitExtSend(IntPtr usbDevice, IntPtr data, uint length);

    [DllImport("__Internal")]
    internal static extern int IOKitExtSendAndRead(
                IntPtr usbDevice,
                IntPtr data,
                uint length,
                IntPtr readBuffer,
                uint maxReadBufferSize);

    [DllImport("__Internal")]
    internal static extern IntPtr IOKitExtEnumGetInfo(IntPtr usbDevice);

    // IUsbMac
    public Task<bool> OpenUsbDevice(int token) {
        // A zero pointer means the enumeration had no further device, which is reported as false.
        _usbDevicePointer = IOKitExtEnumDeviceGetNext(token);
        return Task.FromResult(_usbDevicePointer != IntPtr.Zero);
    }

    public Task<int> GetToken() {
        _token = IOKitExtEnumDeviceBegin(idVendor: 0x483, idProduct: 0x5750);
        return Task.FromResult(_token);
    }

    public async Task<ICollection<(string Key, string Value)>> ReadCommand() {
        int maxReadBufferSize = 256;
        // One extra byte beyond the read size holds a terminating zero.
        var readBuffer = Marshal.AllocHGlobal(maxReadBufferSize + 1);

        try {
            // The zero at index 256 lets IndexOf find an end even when the reply fills all 256
            // bytes, giving a 256-character string.
            Marshal.WriteByte(readBuffer, maxReadBufferSize, 0);
            // A zero pointer with length 0 sends nothing, so this only reads; a negative return
            // code is treated as failure.
            var resultCode = IOKitExtSendAndRead(_usbDevicePointer, IntPtr.Zero, 0, readBuffer, (uint)maxReadBufferSize);
            List<(string Key, string Value)> result = [
                ("status", resultCode >= 0 ? "true" : "false")
            ];
            if (resultCode >= 0) {
                try {
                    // The text ends at the first zero byte and is copied out before the buffer is
                    // freed; each byte is one character, so a binary reply keeps its bytes.
                    var bytes = new byte[maxReadBufferSize + 1];
                    Marshal.Copy(readBuffer, bytes, 0, bytes.Length);
                    string data = System.Text.Encoding.Latin1.GetString(bytes, 0, Array.IndexOf(bytes, (byte)0));
                    result.Add(("result", data));
                }
                catch {
                    // A failed conversion leaves only the "status" pair, which is still "true".
                    Console.WriteLine($"Error: {resultCode}");
                }
            }
            else {
                Console.WriteLine($"Error: {resultCode}");
            }
            return await Task.FromResult(result);
        }
        finally {
            // The buffer is freed on every path, including when the native call or the copy
            // throws.
            Marshal.FreeHGlobal(readBuffer);
        }
    }

    async Task<bool> IUsbMac.SendCommand(byte[] value) {
        int length = value.Length;
        IntPtr buffer = Marshal.AllocHGlobal(length);
        if (buffer == IntPtr.Zero) {
            return false;
        }
        try {
            Marshal.Copy(value, 0, buffer, length);
            // The native send runs on a thread-pool thread; only a return code of 0 counts as
            // success.
            int resultCode = await Task.Run(() => { return IOKitExtSend(_usbDevicePointer, buffer, (uint)length); });
            return resultCode == 0;
        }
        finally {
            Marshal.FreeHGlobal(buffer);
        }
    }

    Task<bool> IUsbMac.SendCloseCommand() {
        if (_token >= 0)
            IOKitExtEnumDeviceCleanup(_token);
        IOKitExtEnumItemRelease(_usbDevicePointer);
        return Task.FromResult(true);
    }

    /// <summary>
    /// Both fields are set by GetToken and OpenUsbDevice and used by every later call, so each
    /// instance drives one device.
    /// </summary>
    private int _token = 0;
    private IntPtr _usbDevicePointer = 0;
}
