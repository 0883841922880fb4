/*
 * Async contract for opening a USB device by token, sending raw command bytes and reading
 * label/value replies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IUsbMac
{
    Task<bool> OpenUsbDevice(int token);
    Task<int> GetToken();
    Task<bool> SendCommand(byte[] value);
    Task<ICollection<(string Label, string Value)>> ReadCommand();
    Task<bool> SendCloseCommand();
}
