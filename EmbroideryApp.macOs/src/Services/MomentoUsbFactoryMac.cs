/*
 * Produces cutter connections over USB on macOS.
 */
using System.Threading.Tasks;
using EmbroideryApp.Cutter;
using EmbroideryApp.Services;

namespace EmbroideryApp.macOs.Services
{
    internal class MomentoUsbFactoryMac : IMomentoUsbFactory
    {
        private IUsbMac _usbMac;
        public Task<ICutterConnection> CreateConnection()
        {
            // Each call makes a new UsbMac and replaces the one held before.
            _usbMac = new UsbMac();
            return CutterConnectionUSB.CreateIfUsbIsAvailable(_usbMac);
        }

        public Task<bool> IsAvailable()
        {
            // Reports the connection as available without checking any device.
            return Task.FromResult(true);
        }
    }
}
