/*
 * Declares the transport contract that the command code drives: it sends raw bytes and receives a
 * reply, each with an optional millisecond timeout. It also declares hooks for USB logging and for
 * building a command factory from a connection.
 */
using System;
using System.Threading.Tasks;

namespace EmbroideryApp.Cutter
{
    public interface ICutterConnection {
        Action<string> Logger { get; set; }
        Task<bool> SendBytes(byte[] bytes, int? timeoutInMilliseconds = default);
        Task<byte[]> RecvBytes(int? timeoutInMilliseconds);
        bool IsValidAndOpen { get; }
        void Close();
        bool CanWrite { get; }
        bool CanRead { get; }
    }

    public interface ICutterUSBLogger {
        Task EnableLogging(int logLevel);
    }
    public interface ICyreRaCommandFactoryFactory {
        Task<CyreRaCommandFactory> CreateFactory(ICutterConnection connection);
    }
}
