namespace Cyvarix.Crafting.Models;

/// <summary>
/// Machine information as the cutter reports it (the canvas reads its MAC address when it adds a machine).
/// </summary>
public static class M5200qAPI
{
    public struct _MomentoInfo { public _Machine machine; }
    public struct _Machine { public string MacAddress; }
}
