/*
 * Talks to a USB device through a native library whose single command entry point takes and
 * returns lists of string pairs. MomentoUsbDll wraps the raw imports: it builds a native pair list
 * from managed tuples, calls the handler, and copies the reply back into an array. MomentoUsb
 * builds open, close, send and recv requests on top of that and keeps the connection token
 * returned by open. It refuses send and recv until a token is held. Byte payloads cross the
 * boundary as base64 text and timeouts as decimal strings.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Windows.Storage.Streams;
using Cyvarix.Crafting.Utility;
using Windows.UI.Shell;

namespace quaviZo.Platforms.Windows;

#region Usb Communication Wrapper using momento-usb-dll.dll, imported via DllImportAttribute


internal class MomentoUsb: MomentoUsbDll
{
    private int? _usbToken;

    /// <summary>
    /// Scans the pairs in order and returns the value of the first one whose key matches exactly.
    /// With no match, value is null and the result is false.
    /// </summary>
    private bool Find((string, string)[] vStringPair, string key, out string value)
    {
        foreach (var (pairKey, pairValue) in vStringPair)
        {
            if (pairKey == key)
            {
                value = pairValue;
                return true;
            }
        }
        value = null;
        return false;
    }
    
    /// <summary>
    /// The held token is the only open state, and Close clears it.
    /// </summary>
    internal bool IsUsbOpen => _usbToken != null;

    /// <summary>
    /// Returns false without contacting the device when a token is already held. A reply of result
    /// ok with a token stores that token both here and in App.LastToken. On already_opened, the
    /// token last recorded in App.LastToken is closed and open is tried exactly once more. Any
    /// other reply yields false.
    /// </summary>
    internal bool Open()
    {
        if (_usbToken != null)
            return false;

        (string, string)[] openCommand = [("command", "open")];
        var result = UsbCommandHandler(openCommand).DumpIfDebug(openCommand);
        if (Find(result, "result", out var r1) && r1 == "ok" && Find(result, "usb_connection_token",out var token))
        {
            // int.Parse throws if the token text is not an integer, and the retry path below
            // behaves the same way.
            _usbToken = int.Parse(token);
            App.LastToken = int.Parse(token);
            return true;
        }

        if (Find(result, "result", out var r2) && r2 == "already_opened")
        {
            (string, string)[] closeCommand = [("command", "close"), ("usb_connection_token", $"{App.LastToken}")];
            UsbCommandHandler(closeCommand).DumpIfDebug(closeCommand);

            var result2 = UsbCommandHandler(openCommand).DumpIfDebug(openCommand);

            if (Find(result2, "result", out var r12) && r12 == "ok" && Find(result2, "usb_connection_token",out var retryToken))
            {
                _usbToken = int.Parse(retryToken);
                App.LastToken = int.Parse(retryToken);
                return true;
            }

            return false;
        }
        return false;
    } 
    
    internal void Close()
    {
        if (_usbToken != null)
        {
            (string, string)[] closeCommand =
            [
                ("command", "close"),
                ("usb_connection_token", $"{_usbToken.Value}")
            ];
            UsbCommandHandler(closeCommand).DumpIfDebug(closeCommand);
            // The token is cleared whatever the close reply says, so IsUsbOpen turns false even if
            // the device rejected the close.
            _usbToken = null;
        }
    }

    /// <summary>
    /// Only result ok counts as success. For example, a timeout of 5000 is sent as the string
    /// "5000", and the data is sent as base64.
    /// </summary>
    internal bool Send(byte[] data, Int32 timeoutInMilliseconds)
    {
        if (_usbToken == null)
            return false;
            
        (string, string)[] sendCommand =
        [
            ("command", "send"),
            ("byte_sequence_base64", Convert.ToBase64String(data)),
            ("optional_timeout_in_integer_milliseconds", $"{timeoutInMilliseconds}")
        ];
        var result = UsbCommandHandler(sendCommand).DumpIfDebug(sendCommand);
        return Find(result, "result", out var r1) && r1 == "ok";
    }

    internal byte[] Recv(Int32 timeoutInMilliseconds)
    {
        if (_usbToken == null)
            return null;

        (string, string)[] recvCommand =
        [
            ("command", "recv"),
            ("optional_timeout_in_integer_milliseconds", $"{timeoutInMilliseconds}")
        ];
        var result = UsbCommandHandler(recvCommand).DumpIfDebug(recvCommand);
        // A reply without ok, or without the base64 field, yields null, just as when no token is
        // held.
        if (Find(result, "result", out var r1) && r1 == "ok" && Find(result, "byte_sequence_recv_base64",out var base64))
        {
            return Convert.FromBase64String(base64);
        }
        return null;
    }
}

internal static class MomentoUsbExtensions
{
    internal static (string, string)[] DumpIfDebug(this (string, string)[] vspResult, (string, string)[] args)
    {
        return vspResult;
    }
}

#endregion


#region Implementation of native DLL imported functions

internal class MomentoUsbDll
{
  const string LIB = "momento-usb-dll.dll";

  [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
  protected static extern nint VStringPairMake();
  [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void VStringPairFree(nint p);
  
  [DllImport(LIB, EntryPoint = "VStringPairRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
  static extern nint VStringPairRead_(nint p, uint index, uint pairIndex);
  [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
  static extern void VStringPairAdd(nint p, string a, string b);

  [DllImport(LIB, EntryPoint = "UsbCommandHandler", CallingConvention = CallingConvention.Cdecl)]
  static extern nint UsbCommandHandler_(nint stringPair);

  /// <summary>
  /// Reads both strings of the pair at index by asking the library for slots 0 and 1. A null
  /// pointer for either slot means there is no such pair and gives null. PtrToStringAnsi copies the
  /// text into managed strings.
  /// </summary>
  protected static (string, string)? VStringPairRead(nint p, uint index)
  {
      var item = new string[2];

      for (uint n = 0; n < 2; n++)
      {
          var i = VStringPairRead_(p, index, n);
          if (i == nint.Zero)
              return null;
          else
              item[n] = Marshal.PtrToStringAnsi(i);
      }
      return (item[0], item[1]);
  }

  /// <summary>
  /// Copies commands in order into a fresh native list, passes that list to the handler, and
  /// returns the reply pairs. A null reply becomes an empty array, which Find then reports as
  /// having no result key.
  /// </summary>
  protected static (string, string)[] UsbCommandHandler((string, string)[] commands)
  {
      var vStringPair1 = VStringPairMake();
      // The using-declared guard holds the free call for the request list and is tied to the
      // method's scope.
      using var _ = new ScopeGuard(() => VStringPairFree(vStringPair1));

      foreach (var item in commands)
      {
          VStringPairAdd(vStringPair1, item.Item1, item.Item2);
      }

      var vStringPair = UsbCommandHandler_(vStringPair1);
      using var __ = new ScopeGuard(() => 
      {
          if (vStringPair != nint.Zero)
              VStringPairFree(vStringPair);
      });
      
      if (vStringPair == nint.Zero)
          return [];

      // ToArray copies every pair out now, before the guards at the end of this scope run, so no
      // lazy read touches a released list.
      return EnumerateVStringPair(vStringPair).ToArray();
  }

  protected static void VStringPairTest()
  {
      nint vStringPair = nint.Zero;
      try
      {
          vStringPair = VStringPairMake();
          VStringPairAdd(vStringPair, "some", "thing");
          VStringPairAdd(vStringPair, "another", "ting");

          foreach (var item in EnumerateVStringPair(vStringPair))
          {
          }
      }
      finally
      {
          if (vStringPair != nint.Zero)
            VStringPairFree(vStringPair);
      }
  }

  /// <summary>
  /// Yields pairs by index until a read returns null or maxExpectedValues reads have been made, so
  /// a reply is capped at 1000 pairs by default.
  /// </summary>
  protected static IEnumerable<(string, string)> EnumerateVStringPair(nint p, uint maxExpectedValues = 1000)
  {
      for (uint i = 0; i < maxExpectedValues; i++)
      {
          if (VStringPairRead(p, i) is not {} item)
              yield break;

          yield return item;
      }
  }
}

#endregion
