/*
 * Adapts the native USB wrapper to the cutter connection interface, and only hands out a
 * connection when a device opens at creation time.
 */
using System;
using System.Threading.Tasks;
using Cyvarix.Crafting.Cutter;
using Windows.Storage;

namespace quaviZo.Platforms.Windows
{
    public class CutterConnectionWindows: ICutterConnection
    {
        private MomentoUsb _usb;

        /// <summary>
        /// Returns null when Open fails, so any connection a caller gets already holds a token.
        /// </summary>
        internal static ICutterConnection CreateUsbIfAvailable()
        {
            var usb = new MomentoUsb();
            if (!usb.Open())
                return null;
            return new CutterConnectionWindows(){_usb = usb};
        }

        Action<string> ICutterConnection.Logger { get; set; }
        /// <summary>
        /// All three flags report the same token state, and a null wrapper counts as closed.
        /// </summary>
        bool ICutterConnection.IsValidAndOpen => _usb?.IsUsbOpen ?? false;
        bool ICutterConnection.CanWrite => _usb?.IsUsbOpen ?? false;
        bool ICutterConnection.CanRead => _usb?.IsUsbOpen ?? false;
        void ICutterConnection.Close()
        {
            _usb?.Close();
        }

        /// <summary>
        /// The task completes synchronously, so the native call blocks the caller. A null timeout
        /// becomes 5000 ms, and the same default applies to SendBytes.
        /// </summary>
        Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
        {
            if (!_usb.IsUsbOpen)
                return Task.FromResult<byte[]>(null);
            return Task.FromResult(_usb.Recv(timeoutInMilliseconds ?? 5000));
        }

        Task<bool> ICutterConnection.SendBytes(byte[] bytes, int? timeoutInMilliseconds)
        {
            if (!_usb.IsUsbOpen)
                return Task.FromResult(false);  
            return Task.FromResult(_usb.Send(bytes, timeoutInMilliseconds ?? 5000));
        }
    }
}
