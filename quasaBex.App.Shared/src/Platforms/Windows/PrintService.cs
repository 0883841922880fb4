/*
 * Shows the Windows print dialog for a PDF held in a MemoryStream and prints each of its pages as
 * an image. The overload that takes a window loads the PDF into pdfDocument and builds a new
 * PrintDocument whose Paginate, GetPreviewPage and AddPages handlers render pages from it. It also
 * hooks PrintTaskRequested on the window's PrintManager so the dialog receives printDocSource. The
 * handlers share pdfDocument, printDocument and printDocSource, so a second print overwrites all
 * three. The overloads without a window throw NotSupportedException.
 */
using WinRT.Interop;

using Microsoft.UI.Xaml.Printing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using Windows.Storage.Streams;
using Windows.Data.Pdf;
using Windows.Graphics.Printing;

using System.Runtime.InteropServices.WindowsRuntime;

namespace quasaBex.App.Shared.Services
{
    public class PrintService : IPrintService, IDisposable
    {
        #region IPrintService
        public Task PrintDocument(MemoryStream stream)
        {
            throw new NotSupportedException();
        }

        public Task<MemoryStream> CaptureScrollViewAsync(Microsoft.Maui.Controls.ScrollView scrollView)
        {
            throw new NotSupportedException();
        }
        #endregion


        private PrintDocument printDocument;
        private IPrintDocumentSource printDocSource;
        PdfDocument pdfDocument;
        nint hWnd;
        


        /// <summary>
        /// Any exception, whether from loading the PDF or from showing the dialog, is swallowed, so
        /// callers cannot tell whether the dialog appeared.
        /// </summary>
        public async Task PrintDocument(MemoryStream inputStream, object Window)
        {
            try
            {
                // Must run first: OnAddPages adds the pages to the printDocument created here
                // when the print UI asks for them.
                RegisterPrint();
                hWnd = WindowNative.GetWindowHandle(Window);

                await LoadPdfFromStreamAsync(inputStream);


                var printmanager = PrintManagerInterop.GetForWindow(hWnd);
                // Removing before adding keeps exactly one subscription of this handler when
                // printing runs again for the same window.
                printmanager.PrintTaskRequested -= PrintTaskRequested;
                printmanager.PrintTaskRequested += PrintTaskRequested; 
                await PrintManagerInterop.ShowPrintUIForWindowAsync(hWnd);
            }
            catch (Exception ex)
            {


            }

        }



        #region Print
        public void RegisterPrint()
        {
            printDocument = new PrintDocument();
            printDocument.Paginate += OnPaginate;
            printDocument.GetPreviewPage += OnGetPreviewPage;
            printDocument.AddPages += OnAddPages;
            printDocSource = printDocument.DocumentSource;
        }

        private void OnPaginate(object sender, PaginateEventArgs e)
        {
            if (pdfDocument != null)
            {
                // Final tells the preview that the count is exact; it comes straight from the PDF,
                // so a 3-page PDF previews as 3 pages.
                printDocument.SetPreviewPageCount((int)pdfDocument.PageCount, PreviewPageCountType.Final);
            }
        }


        private void OnGetPreviewPage(object sender, GetPreviewPageEventArgs e)
        {
            // The print UI numbers pages from 1 while GetPage takes a 0-based index, so preview
            // page 1 renders PDF page 0; a number past PageCount sets no preview page.
            if (pdfDocument != null && e.PageNumber <= pdfDocument.PageCount)
            {
                var page = pdfDocument.GetPage((uint)(e.PageNumber - 1));
                var canvas = new Canvas();
                var image = new Microsoft.UI.Xaml.Controls.Image();
                using (var stream = new InMemoryRandomAccessStream())
                {
                    // This blocks on the async render because the handler is synchronous; the
                    // image must be in the stream before SetSource reads it.
                    page.RenderToStreamAsync(stream).AsTask().Wait();
                    var bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(stream);
                    image.Source = bitmapImage;
                    canvas.Children.Add(image);
                }
                printDocument.SetPreviewPage(e.PageNumber, canvas);
            }
        }

        private void OnAddPages(object sender, AddPagesEventArgs e)
        {
            if (pdfDocument != null)
            {
                // Every PDF page is rendered to a bitmap inside a Canvas and added in order;
                // AddPagesComplete is only called when a PDF was loaded.
                for (uint i = 0; i < pdfDocument.PageCount; i++)
                {
                    var page = pdfDocument.GetPage(i);
                    var canvas = new Canvas();
                    var image = new Microsoft.UI.Xaml.Controls.Image();
                    using (var stream = new InMemoryRandomAccessStream())
                    {
                        page.RenderToStreamAsync(stream).AsTask().Wait();
                        var bitmapImage = new BitmapImage();
                        bitmapImage.SetSource(stream);
                        image.Source = bitmapImage;
                        canvas.Children.Add(image);
                    }
                    printDocument.AddPage(canvas);
                }
                printDocument.AddPagesComplete();
            }
        }


        public async Task LoadPdfFromStreamAsync(MemoryStream memoryStream)
        {
            // The bytes are copied into a WinRT random-access stream because
            // PdfDocument.LoadFromStreamAsync takes a WinRT stream, not a .NET MemoryStream.
            var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
            using (Windows.Storage.Streams.IOutputStream outputStream = stream.GetOutputStreamAt(0))
            {
                await outputStream.WriteAsync(memoryStream.GetWindowsRuntimeBuffer());
                await outputStream.FlushAsync();
            }

            pdfDocument = await PdfDocument.LoadFromStreamAsync(stream);
            
        }


        private void PrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs args)
        {
            // The job is named "quasaBex" and the media size is fixed to ISO A4. The source is the
            // one captured in RegisterPrint.
            args.Request.CreatePrintTask("quasaBex", sourceRequested => sourceRequested.SetSource(printDocSource)).Options.MediaSize = PrintMediaSize.IsoA4;
        }



        #endregion

        /// <summary>
        /// Does nothing when RegisterPrint never ran, since printDocument is null before that. Only
        /// the most recent printDocument is detached.
        /// </summary>
        public void Dispose()
        {
            if (printDocument == null)
                return;
            printDocument.Paginate -= OnPaginate;
            printDocument.GetPreviewPage -= OnGetPreviewPage;
            printDocument.AddPages -= OnAddPages;
        }
    }

}
