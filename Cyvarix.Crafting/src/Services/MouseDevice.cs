using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Cyvarix.Crafting.Services;

public interface IUsbMac
{
    // Open the USB device by enumeration token
    Task<bool> OpenUsbDevice(int token);

    // Begin enumerating the USB devices and return the enumeration token
    Task<int> GetToken();

    // Read the data sent by the device
    Task<ICollection<(string key, string value)>?> ReadCommand();

    // Write the data to the device
    Task<bool> SendCommand(byte[] value);

    // Close USB device
    Task<bool> SendCloseCommand();
}

/// <summary>
/// Holds one enumeration token and one device pointer, so one instance drives one device at a time.
/// </summary>
public class UsbMac : IUsbMac
{
    internal const string IOKitDylib = "/System/Library/Frameworks/IOKit.framework/IOKit";
    [DllImport(IOKitDylib, EntryPoint = "IOServiceMatching", CharSet = CharSet.Ansi)]
    internal static extern IntPtr IOServiceMatching(string name);

    // Begin enumerating devices with specific VID and PID
    [DllImport("__Internal", EntryPoint = "IOKitExtEnumDeviceBegin")]
    internal static extern int IOKitExtEnumDeviceBegin(int idVendor, int idProduct);

    // Get the next device. Returns IntPtr.Zero when no more devices.
    [DllImport("__Internal", EntryPoint = "IOKitExtEnumDeviceGetNext")]
    internal static extern IntPtr IOKitExtEnumDeviceGetNext(int token);

    // Free the device pointer
    [DllImport("__Internal", EntryPoint = "IOKitExtEnumItemRelease")]
    internal static extern void IOKitExtEnumItemRelease(IntPtr usbDevice);

    // Clean up after enumeration
    [DllImport("__Internal", EntryPoint = "IOKitExtEnumDeviceCleanup")]
    internal static extern void IOKitExtEnumDeviceCleanup(int token);

    // Send data
    [DllImport("__Internal", EntryPoint = "IOKitExtSend")]
    internal static extern int IOKitExtSend(IntPtr usbDevice, IntPtr data, uint length);

    // Send data and read data
    [DllImport("__Internal", EntryPoint = "IOKitExtSendAndRead")]
    internal static extern int IOKitExtSendAndRead(IntPtr usbDevice, IntPtr data, uint length, IntPtr readBuffer, uint maxReadBufferSize);

    [DllImport("__Internal", EntryPoint = "IOKitExtEnumGetInfo")]
    internal static extern IntPtr IOKitExtEnumGetInfo(IntPtr usbDevice);

    int _token;
    IntPtr _usbDevicePointer = IntPtr.Zero;

    public Task<bool> OpenUsbDevice(int token)
    {
        // Takes the next device from the enumeration. IntPtr.Zero means no device matched, and the
        // open reports false.
        _usbDevicePointer = UsbMac.IOKitExtEnumDeviceGetNext(token);
        return Task.FromResult(_usbDevicePointer != IntPtr.Zero);
    }

    public Task<int> GetToken()
    {
        // The enumeration is filtered to this vendor and product ID pair. The token is kept so
        // that close can clean up the enumeration.
        _token = UsbMac.IOKitExtEnumDeviceBegin(0x483, 0x5750);
        return Task.FromResult(_token);
    }

    public async Task<ICollection<(string key, string value)>?> ReadCommand()
    {
        // Replies are read into a fixed 256-byte unmanaged buffer followed by one zero byte, which
        // the finally block frees on every path.
        int batchSize = 256;
        IntPtr readBuffer = Marshal.AllocHGlobal(batchSize + 1);
        try
        {
            Marshal.WriteByte(readBuffer, batchSize, 0);
            // No data and zero length make this a read-only call. A negative count is an error
            // code and sets "status" to "false".
            int readCount = IOKitExtSendAndRead(_usbDevicePointer, IntPtr.Zero, 0, readBuffer, (uint)batchSize);

            var result = new List<(string key, string value)>() { ("status", readCount >= 0 ? "true" : "false") };

            if (readCount >= 0)
            {
                try
                {
                    // The text ends at the first zero byte, not at readCount; each byte is one
                    // character, so a binary reply keeps its bytes.
                    var bytes = new byte[batchSize + 1];
                    Marshal.Copy(readBuffer, bytes, 0, bytes.Length);
                    var readString = System.Text.Encoding.Latin1.GetString(bytes, 0, Array.IndexOf(bytes, (byte)0));
                    result.Add(("result", readString));
                }
                catch
                {
                    Console.WriteLine($"Error: {readCount}");
                }
            }
            else
            {
                Console.WriteLine($"Error: {readCount}");
            }
            return await Task.FromResult(result);
        }
        finally
        {
            Marshal.FreeHGlobal(readBuffer);
        }
    }

    async Task<bool> IUsbMac.SendCommand(byte[] value)
    {
        IntPtr buffer = Marshal.AllocHGlobal(value.Length);
        if (buffer == IntPtr.Zero)
        {
            return false;
        }
        try
        {
            Marshal.Copy(value, 0, buffer, value.Length);

            // The native send runs on the thread pool while the buffer stays allocated until it
            // returns. A return code of 0 means success.
            var result = await Task.Run(() => UsbMac.IOKitExtSend(_usbDevicePointer, buffer, (uint)value.Length));
            return result == 0;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    Task<bool> IUsbMac.SendCloseCommand()
    {
        // Close USB device
        if (_token >= 0)
        {
            UsbMac.IOKitExtEnumDeviceCleanup(_token);
        }
        UsbMac.IOKitExtEnumItemRelease(_usbDevicePointer);
        return Task.FromResult(true);
    }
}
