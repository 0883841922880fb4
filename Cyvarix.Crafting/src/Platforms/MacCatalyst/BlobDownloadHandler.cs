/*
 * Turns a script message from a web view into a downloadable file. The message dictionary supplies
 * a file name and either a data URL or raw Base64, which is decoded and written into the temp
 * directory. The file is then offered through a document picker on the main queue, presented from
 * the view controller given at construction, and deleted if the user cancels. Failures are written
 * to the console rather than raised.
 */
using CoreFoundation;
using Foundation;
using System;
using System.Collections.Generic;
using UIKit;
using WebKit;

namespace Cyvarix.Crafting.Platforms.MacCatalyst;

public class BlobDownloadHandler : WKScriptMessageHandler
{
    private readonly UIViewController _parentViewController;

    public BlobDownloadHandler(UIViewController parentViewController)
    {
        _parentViewController = parentViewController;
    }

    public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
    {
        var body = message.Body as NSDictionary;
        if (body != null)
        {
            // A missing name falls back to a fixed default, and the name is still checked against
            // the temp directory later.
            var fileName = body["fileName"]?.ToString() ?? "downloaded_file";
            var fileUrl = body["fileUrl"]?.ToString();  // might be base64 data
            var base64Data = body["fileData"]?.ToString();

            // A non-empty fileUrl wins over fileData, even when its format is then rejected.
            if (!string.IsNullOrEmpty(fileUrl))
            {
                // If this is a data URL (e.g., "data:application/zip;base64,AAAA..."), extract the Base64 part:
                var parts = fileUrl.Split(',');
                // Only the text after the first comma is kept: for
                // "data:application/zip;base64,AAAA" that is "AAAA".
                if (parts.Length > 1)
                {
                    var base64Part = parts[1];
                    HandleDownload(fileName, base64Part);
                }
                else
                {
                    // Not a valid data URL format
                    Console.WriteLine("Unexpected fileUrl format: " + fileUrl);
                }
            }
            else if (!string.IsNullOrEmpty(base64Data))
            {
                // Already have base64 data
                HandleDownload(fileName, base64Data);
            }
            else
            {
                Console.WriteLine("fileUrl is null or empty.");
            }
        }
    }

    private void HandleDownload(string fileName, string base64Data)
    {
        try
        {
            // Convert the base64 string into NSData
            var data = new NSData(base64Data, NSDataBase64DecodingOptions.None);

            // Write that data into a temporary file
            var tempRoot = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
            // The trailing separator stops a sibling directory from passing the prefix test: with
            // root "/tmp", the path "/tmpx/f" would otherwise match.
            if (!tempRoot.EndsWith(System.IO.Path.DirectorySeparatorChar))
            {
                tempRoot += System.IO.Path.DirectorySeparatorChar;
            }
            var destination = System.IO.Path.GetFullPath(System.IO.Path.Combine(tempRoot, fileName));
            // Names that climb out, such as "../x", resolve outside tempRoot and are dropped
            // without writing anything.
            if (!destination.StartsWith(tempRoot, StringComparison.Ordinal))
            {
                Console.WriteLine("Invalid file name: " + fileName);
                return;
            }
            var tempUrl = NSUrl.FromFilename(destination);

            if (data.Save(tempUrl, true, out NSError error))
            {
                // The picker is built and presented on the main queue, where UIKit expects its
                // work.
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    var picker = new UIDocumentPickerViewController(new[] { tempUrl }, UIDocumentPickerMode.ExportToService);
                    picker.DidPickDocumentAtUrls += (sender, e) =>
                    {
                        Console.WriteLine("File saved successfully");
                    };
                    // Only a cancel deletes the temp file; after a successful export the file is
                    // left in place, and removal errors are ignored.
                    picker.WasCancelled += (sender, e) =>
                    {
                        Console.WriteLine("Save cancelled by user");
                        // Delete the temporary file
                        try
                        {
                            NSFileManager.DefaultManager.Remove(tempUrl, out NSError removeError);
                        }
                        catch
                        { }
                    };

                    // Present the picker
                    _parentViewController.PresentViewController(picker, true, null);
                });
            }
            else
            {
                Console.WriteLine("Error saving temp file: " + error?.LocalizedDescription);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error handling blob download: {ex}");
        }
    }
}
