/*
 * Mac Catalyst implementations of the keyboard and clipboard services. The clipboard service reads
 * the general pasteboard image and returns it as PNG bytes in a new memory stream, or null when
 * the pasteboard holds no image.
 */
using System.Linq;
using Foundation;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.ApplicationModel;
using System.IO;
using UIKit;
using Newtonsoft.Json;
using System.Drawing;
using System.Threading.Tasks;
using Mopups.Services;
using CoreGraphics;
using System.Collections.Concurrent;
using CommunityToolkit.Maui.Core.Extensions;


namespace quasaBex.App.Shared.Services
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public KeyboardHelper()
        {
        }
       public void DismissKeyboard()
        {
            
        }
    }

    public class ClipboardDataService : IClipboardDataService
    {
        public async Task<Stream> GetImageStreamFromClipboardAsync()
        {
            // Prüfe, ob ein Bild im Clipboard liegt
            if (UIPasteboard.General.Image is UIImage image)
            {
                    using (var data = image.AsPNG()) // oder .AsJPEG(), je nach Bedarf
                    {
                        // The bytes are copied into the stream, so the NSData can be disposed
                        // before the caller reads the stream.
                        return new MemoryStream(data.ToArray());
                    }
            }
            return null;
        }


    }
}
