/*
 * Subscribes to the MAUI clipboard change event when constructed, and writes the current UTC time
 * to the console each time the clipboard content changes.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System;

namespace Cyvarix.Crafting.ViewModels
{
    public class ClipboardTest
    {
        public ClipboardTest() {
            Clipboard.ClipboardContentChanged += OnClipboardContentChanged;
        }

        void OnClipboardContentChanged(object? sender, EventArgs e)
        {
            Console.WriteLine($"Last clipboard change at {DateTime.UtcNow:T}");
        }
    }
}
