/*
 * Prints a PDF stream by writing it to a temp file, opening it as a PdfKit document and running a
 * print operation. The paper size and orientation come from the last SetPrintingPaperSizeHint
 * call, so that call must come first. Without it, both sizes are zero, giving a 0×0 portrait page.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EmbroideryApp.Services;
using PdfKit;

namespace EmbroideryApp.macOs
{
    class PrintService : IPrintService
    {
        private float _pdfPathWidthInMm;
        private float _pdfPageHeightInMm;
        private (float Left, float Top, float Right, float Bottom)? _marginInMm;

        public void SetPrintingPaperSizeHint(float widthInMm, float heightInMm, (float Left, float Top, float Right, float Bottom)? marginInMm)
        {
            _pdfPathWidthInMm = widthInMm;
            _pdfPageHeightInMm = heightInMm;
            _marginInMm = marginInMm;
        }

        public Task Print(Stream inputStream, string fileName, string jobName, string materialSize)
        {
            // The file name is used as given inside the temp directory, so a file of the same name
            // is overwritten.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
            using (var stream = new MemoryStream())
            {
                // Rewinding first copies the whole stream even if it was already read, so the
                // input must be seekable.
                inputStream.Position = 0;
                inputStream.CopyTo(stream);
                File.WriteAllBytes(path, stream.ToArray());
            }

            // Landscape is used only when the hint is wider than tall, such as 297×210 mm; a
            // square hint gives portrait. The paper size then divides millimetres by 0.353 per
            // point, so 210×297 mm rounds to 595×841 points.
            var printInfo = new NSPrintInfo
            {
                Orientation = _pdfPageHeightInMm < _pdfPathWidthInMm ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait,
                HorizontalPagination = NSPrintingPaginationMode.Fit,
                VerticalPagination = NSPrintingPaginationMode.Fit,
                LeftMargin = 0, RightMargin = 0, TopMargin = 0, BottomMargin = 0,
            };

            //https://www.prepressure.com/library/paper-size/din-b (B-series sizes)
            //https://www.prepressure.com/library/paper-size/din-a (A-series sizes)
            // Printing "points" = mm / 1/72 * 25.4 mm (Inch in mm)
            printInfo.PaperSize = new CGSize(width: (nfloat)Math.Round(_pdfPathWidthInMm / 0.353), height: (nfloat)Math.Round(_pdfPageHeightInMm / 0.353));

            var pdfView = new PdfView()
            {
                AutoScales = false,
                DisplayMode = PdfDisplayMode.SinglePage,
                BackgroundColor = NSColor.Clear,

            };

            var fileUrl = NSUrl.FromFilename(path);
            pdfView.Document = new PdfDocument(fileUrl);

            // PdfPrintScalingMode.None keeps the page at its own size, and false turns off
            // automatic rotation.
            var op = pdfView.Document.GetPrintOperation(printInfo, PdfPrintScalingMode.None, false);
            op.ShowsPrintPanel = true;
            op.ShowsProgressPanel = true;
            op.CanSpawnSeparateThread = true;
            op.PrintPanel.Options = NSPrintPanelOptions.ShowsCopies | NSPrintPanelOptions.ShowsPageRange |
                NSPrintPanelOptions.ShowsPaperSize | NSPrintPanelOptions.ShowsOrientation |
                NSPrintPanelOptions.ShowsScaling | NSPrintPanelOptions.ShowsPrintSelection |
                NSPrintPanelOptions.ShowsPageSetupAccessory | NSPrintPanelOptions.ShowsPreview;

            // The returned task is already complete when Print returns, so awaiting it waits for
            // nothing beyond this call.
            op.RunOperation();

            return Task.CompletedTask;
        }
    }
}
