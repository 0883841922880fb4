/*
 * The native USB operations the cutter connection calls: token, open, send, read key/value reply,
 * close.
 */
namespace EmbroideryApp.Services;

public interface IUsbMac {
    Task<bool> OpenUsbDevice(int token);
    Task<int> GetToken();
    Task<bool> SendCommand(byte[] value);
    Task<ICollection<(string Key, string Value)>> ReadCommand();
    Task<bool> SendCloseCommand();
}
