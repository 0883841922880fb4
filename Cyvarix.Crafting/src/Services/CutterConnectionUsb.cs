/*
 * Adapts an IUsbMac device to ICutterConnection. CreateIfUsbIsAvailable opens the device with an
 * enumeration token, sets the open flag, and exchanges an RSVER command twice, returning the
 * connection only if the second exchange reads back. RecvBytes unpacks the key/value reply from
 * ReadCommand into bytes, and SendBytes passes bytes straight through. Close, Dispose and the
 * finalizer share the _isOpen flag, so the close command is sent at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Cyvarix.Crafting.Cutter;

namespace Cyvarix.Crafting.Services;

internal class CutterConnectionUSB : ICutterConnection, IDisposable
{
    private IUsbMac _usbMac;
    private bool _disposedValue;

    Action<string>? ICutterConnection.Logger { get; set; }
    /// <summary>
    /// Held as 0 or 1 in an int so that Interlocked and Volatile can update and read it across
    /// threads.
    /// </summary>
    private int _isOpen = 0;


    /// <summary>
    /// IsValidAndOpen also needs the device open; CanWrite and CanRead report only that an IUsbMac
    /// is present.
    /// </summary>
    bool ICutterConnection.IsValidAndOpen => _usbMac != null && Volatile.Read(ref _isOpen) == 1;
    bool ICutterConnection.CanWrite => _usbMac != null;
    bool ICutterConnection.CanRead => _usbMac != null;
    string usb_connection_token => "usb_connection_token";


    async void ICutterConnection.Close()
    {
        // Exchange clears the flag and returns its old value, so only the first call after opening
        // sends the close command.
        if (Interlocked.Exchange(ref _isOpen, 0) == 1 && _usbMac != null)
        {
            await _usbMac.SendCloseCommand();
        }
    }


    /// <summary>
    /// Any exception or a failed open yields (false, ""); success returns the token as text.
    /// </summary>
    private async Task<(bool, string)> Open()
    {
        try
        {
            var token = await _usbMac.GetToken();
            var open_result = await _usbMac.OpenUsbDevice(token);

            if (!open_result)
                return (false, "");

            return (true, token.ToString());
        }
        catch (Exception)
        {
        }

        return (false, "");
    }

    public static async Task<ICutterConnection?> CreateIfUsbIsAvailable(IUsbMac usbMac)
    {
        try
        {
            if (usbMac == null)
                return null;

            var result = new CutterConnectionUSB
            {
                _usbMac = usbMac,
            };

            var (open_success, token) = await result.Open();

            if (!open_success)
                return null;

            // The flag is set before the probe exchanges, so IsValidAndOpen already reports true
            // while they run.
            result._isOpen = 1;

            var dummyCommand = new CyreRaCommand_RSVER();
            // The result of this first exchange is discarded; only the second one decides whether
            // the connection is returned.
            await result.SendRecvCmd(dummyCommand, latency_ms: 250, latency_wait_ms: 250);
            var (can_read, response) = await result.SendRecvCmd(dummyCommand, latency_ms: 250, latency_wait_ms: 250);

            if (!can_read)
                return null;

            return result;
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    /// Returns null when ReadCommand gives null, when the "status" entry is missing or not exactly
    /// "true", or when no "result" entry exists.
    /// </summary>
    async Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
    {
        timeoutInMilliseconds = 3000 * 2;

        this.MaybeLog(() => $"RecvBytes...");

        var response = await _usbMac.ReadCommand();

        if (response == null)
        {
            this.MaybeLog(()=>"RecvBytes - response = null");
            return null;
        }

        var response_result = response.Find("status");

        if (!response_result.Item1)
        {
            this.MaybeLog(()=>"RecvBytes - missing 'result' key");
            return null;
        }

        if (response_result.Item2 != "true")
        {

            this.MaybeLog(()=>"RecvBytes - result != 'ok'... " + response_result.Item2);
            return null;
        }

        var result = response.Find("result");

        if (!result.Item1)
        {
            this.MaybeLog(()=>"RecvBytes - missing expected key");
            return null;
        }

        var v = result.Item2;

        // Returns the bytes of the result string, one byte per character as it was read.
        var encoded = System.Text.Encoding.Latin1.GetBytes(v);
        var decoded = System.Convert.FromBase64String(System.Convert.ToBase64String(encoded));

        return decoded;
    }



    async Task<bool> ICutterConnection.SendBytes(byte[] bytes, int? timeoutInMilliseconds)
    {
        this.MaybeLog(() => $"SendBytes...");
        return await _usbMac.SendCommand(bytes);
    }



    /// <summary>
    /// _disposedValue makes repeated calls do nothing; both the finalizer and Dispose route here
    /// and close the connection.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            // dispose managed state (managed objects)
            ((ICutterConnection)this)?.Close();
            _disposedValue = true;
        }
    }

    ~CutterConnectionUSB()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }

    void IDisposable.Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
