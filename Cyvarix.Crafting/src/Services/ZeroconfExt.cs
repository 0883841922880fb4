/*
 * EmptyList ignores its receiver and returns a new empty key/value list. TriggerPermissionsRequest
 * forwards the call only when the instance also implements IZeroconfPermissions, and otherwise
 * does nothing.
 */
using System.Collections.Generic;

namespace Cyvarix.Crafting.Services
{
    public static class ZeroconfExt
    {
        public static List<(string Key, string Value)> EmptyList(this IZeroconf z)
        {
            return new List<(string Key, string Value)>();
        }

        public static void TriggerPermissionsRequest(this IZeroconf zc)
        {
            if (zc is IZeroconfPermissions zcPerms)
            {
                zcPerms.TriggerPermissionsRequest();
            }
        }
    }
}
