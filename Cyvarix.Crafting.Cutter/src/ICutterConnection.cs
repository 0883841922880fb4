/*
 * Transport used by the command code. SendBytes reports success as a bool, and RecvBytes can
 * return null.
 */
using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Cutter;

public interface ICutterConnection
{
    Action<string> Logger { get; set; }
    Task<bool> SendBytes(byte[] bytes, int? timeoutInMilliseconds = null);
    Task<byte[]> RecvBytes(int? timeoutInMilliseconds = null);
    bool IsValidAndOpen { get; }
    void Close();
    bool CanWrite { get;  }
    bool CanRead { get;  }
}
