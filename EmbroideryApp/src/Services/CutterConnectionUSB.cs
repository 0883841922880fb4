/*
 * Adapts an IUsbMac device to the ICutterConnection interface. The factory opens the device and
 * sends a version command twice. It returns the connection only if the second exchange succeeds,
 * and returns null on any failure or exception. Sends pass the bytes straight to the device.
 * Receives read a key/value reply, require status "true" and a "result" entry, and turn the result
 * text back into bytes. An int flag, read with Volatile and cleared with Interlocked, records
 * whether the connection is open, so the close command is sent at most once, whether Close is
 * reached directly, from Dispose or from the finalizer.
 */
using EmbroideryApp.Cutter;
using System.Runtime.InteropServices;
using System.Text;

namespace EmbroideryApp.Services;

class CutterConnectionUSB : ICutterConnection, IDisposable {

    public static async Task<ICutterConnection> CreateIfUsbIsAvailable(IUsbMac usbMac) {
        try {
            if (usbMac == null) return null;
            var o = new CutterConnectionUSB { _usbMac = usbMac };
            var (res, _) = await o.Open();
            if (!res) return null;
            // The flag is set only after Open succeeded, which makes IsValidAndOpen true before
            // the probe commands run.
            o._isOpen = 1;
            // Check precence (if supported)
            var cmd = new CyreRaCommand_RSVER();
            await o.SendRecvCmd(cmd, 250, timeoutWriteInMilliseconds: 250);
            // 2nd time the cutter responds.
            // Without that, it responds always with a delay -1
            // Can be fixed by the cmdGetVersion, but we don't need it
            var (success2, result2) = await o.SendRecvCmd(cmd, 250, timeoutWriteInMilliseconds: 250);
            return success2 ? o : null;
        }
        catch (Exception) {
            return null;
        }
    }

    // ICutterConnection Properties

    Action<string> ICutterConnection.Logger { get; set; }

    /// <summary>
    /// Volatile.Read pairs with the Interlocked.Exchange in Close, so a close on another thread is
    /// seen here.
    /// </summary>
    bool ICutterConnection.IsValidAndOpen => _usbMac is not null && Volatile.Read(ref _isOpen) == 1;

    bool ICutterConnection.CanWrite => _usbMac is not null;

    bool ICutterConnection.CanRead => _usbMac is not null;

    // ICutterConnection Functions

    async void ICutterConnection.Close() {
        // Exchange returns the previous value, so only the call that flips 1 to 0 sends the close
        // command.
        if (Interlocked.Exchange(ref _isOpen, 0) == 1 && _usbMac is not null)
            await _usbMac.SendCloseCommand();
    }

    async Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds) {
        timeoutInMilliseconds = 6000;

        this.MaybeLog(() => "RecvBytes...");
        var response = await _usbMac.ReadCommand();
        if (response is null) {
            this.MaybeLog(() => "RecvBytes - response = null");
            return null;
        }

        var response_result = response.Find("status");
        if (!response_result.got) {
            this.MaybeLog(() => "RecvBytes - missing 'result' key");
            return null;
        }

        // The status must be exactly "true", the text UsbMac puts there for a non-negative result
        // code.
        if (response_result.gotValue != "true") {
            this.MaybeLog(() => "RecvBytes - result != 'ok'... " + response_result.gotValue);
            return null;
        }

        var result = response.Find("result");
        if (!result.got) {
            this.MaybeLog(() => "RecvBytes - missing expected key");
            return null;
        }

        // Latin1 maps each character 0-255 to one byte, so the text UsbMac built from raw bytes
        // turns back into those bytes; the Base64 encode and decode pair returns the same array.
        return Convert.FromBase64String(Convert.ToBase64String(Encoding.Latin1.GetBytes(result.gotValue)));
    }

    async Task<bool> ICutterConnection.SendBytes(byte[] bytes, int? timeoutInMilliseconds) {
        this.MaybeLog(() => "SendBytes...");
        return await _usbMac.SendCommand(bytes);
    }

    #region IDisposable

    protected virtual void Dispose(bool disposing) {
        // The flag keeps repeated Dispose calls from reaching Close again, though Close is also
        // guarded by its own flag.
        if (!_disposedValue) {
            (this as ICutterConnection)?.Close();
            _disposedValue = true;
        }
    }

    ~CutterConnectionUSB() {
        // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
        Dispose(disposing: false);
    }

    void IDisposable.Dispose() {
        // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    // IDisposable

    private IUsbMac _usbMac;
    private bool _disposedValue;

    #endregion

    private int _isOpen = 0;

    private string usb_connection_token => "usb_connection_token";

    /// <summary>
    /// GetToken starts a device enumeration and OpenUsbDevice takes the next match from it; a
    /// thrown exception is reported as (false, "") like a failed open.
    /// </summary>
    private async Task<(bool success, string token)> Open() {
        try {
            int token = await _usbMac.GetToken();
            if (!await _usbMac.OpenUsbDevice(token))
                return (false, "");
            return (true, token.ToString());
        }
        catch (Exception) {
        }
        return (false, "");
    }
}
