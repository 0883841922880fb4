/*
 * Prints a PDF on Windows through the system print dialog. PrintForWindows copies the input into
 * an in-memory WinRT stream, loads it as a PdfDocument, and stores the document and its page count
 * in fields. It then builds one white canvas per rendered page, registers a PrintDocument with the
 * window's PrintManager, and shows the print UI. The print system then calls back into the class.
 * Pagination files the canvases by page, each preview request hands one canvas over, and AddPages
 * renders every page again as an image for the printer. The paper size hint sizes the canvases,
 * and the material size string chooses the media size and orientation.
 */
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Cyvarix.Crafting.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Printing;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using Windows.Data.Pdf;
using Windows.Globalization;
using Windows.Graphics.Printing;
using WinRT.Interop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;

namespace Cyvarix.Crafting.Services
{
    public partial class PrintService : IPrintService
    {
        /// <summary>
        /// Holds a "size-orientation" string or another value that OnPrintTaskSourceRequested
        /// matches; an empty string leaves the print options untouched.
        /// </summary>
        private string _materialSize = string.Empty;
        private IntPtr hWnd;
        /// <summary>
        /// Set by SetPrintingPaperSizeHint and used as the canvas width; it stays 0 if the hint is
        /// never given.
        /// </summary>
        private double _marginWidth;
        private double _marginHeight;
        private Microsoft.UI.Xaml.Window window;
        internal int pageCount;
        internal PdfDocument pdfDocument;
        private PrintDocument printDocument;
        private IPrintDocumentSource printDocumentSource;
        private string fileName;
        private IRandomAccessStream randomStream;
        /// <summary>
        /// Holds every canvas that IncludeCanvas builds until a preview request takes it out.
        /// </summary>
        private readonly Canvas pdfDocumentPanel = new Canvas();
        /// <summary>
        /// Maps a zero-based page index to its preview canvas.
        /// </summary>
        internal Dictionary<int, UIElement> PrintPreviewPages = new Dictionary<int, UIElement>();
        private PrintManager printMan;
        private PrintTask printTask;
        private List<string> imagePaths = new List<string>();
        private Image imageCtrl = new Image();

        /// <summary>
        /// Must be called with a Window as platformSpecificInput, because its handle is what the
        /// PrintManager and the print UI are tied to.
        /// </summary>
        public async Task PrintForWindows(Stream inputStream, string fileName, string jobName, string materialSize, object platformSpecificInput)
        {
            _materialSize = materialSize;
            this.fileName = fileName;
            window = platformSpecificInput as Microsoft.UI.Xaml.Window;
            hWnd = WindowNative.GetWindowHandle(window);
            // The caller's stream must be seekable, since it is rewound before copying so the
            // whole PDF is read whatever its position was.
            inputStream.Position = 0;
            MemoryStream ms = new MemoryStream();
            await inputStream.CopyToAsync(ms);
            ms.Position = 0;
            randomStream = await ConvertToRandomAccessStream(ms);
            IAsyncOperation<PdfDocument> process = null;
            process = PdfDocument.LoadFromStreamAsync(randomStream);
            // Blocks until the PDF has loaded, so pageCount is set before any canvas or page loop
            // runs.
            process.AsTask().Wait();
            pdfDocument = process.GetResults();
            process = null;
            // Every page loop, and the final preview count, run to this value.
            pageCount = (int)pdfDocument.PageCount;
            try
            {
                // Canvases are built before registration, so that pagination later finds one
                // canvas per page.
                UIDispatcher.Execute(async () =>
                {
                    await IncludeCanvas();
                    RegisterForPrint();
                    await PrintManagerInterop.ShowPrintUIForWindowAsync(hWnd);
                });
            }
            catch
            {
                // Registers and opens the dialog without building canvases first.
                UIDispatcher.Execute(async () =>
                {
                    RegisterForPrint();
                    await PrintManagerInterop.ShowPrintUIForWindowAsync(hWnd);
                });
            }
        }

        /// <summary>
        /// Copies the stream from its current position into an InMemoryRandomAccessStream starting
        /// at offset 0, because PdfDocument loads only from a WinRT random-access stream.
        /// </summary>
        public async Task<IRandomAccessStream> ConvertToRandomAccessStream(MemoryStream memoryStream)
        {
            IRandomAccessStream randomAccessStream = null;
            InMemoryRandomAccessStream memRandomStream = new InMemoryRandomAccessStream();
            var contentStream = new MemoryStream();
            await memoryStream.CopyToAsync(contentStream);
            using var output = memRandomStream.GetOutputStreamAt(0);
            using var dataWriter = new DataWriter(output);
            var writeTask = new Task(() =>
            {
                dataWriter.WriteBytes(contentStream.ToArray());
            });
            writeTask.Start();
            await writeTask;

            // StoreAsync commits the buffered bytes to the output stream; without it the in-memory
            // stream would stay empty.
            await dataWriter.StoreAsync();
            await output.FlushAsync();
            await dataWriter.FlushAsync();

            output.Dispose();
            // Detaching first means disposing the writer does not close the stream it wrote to.
            dataWriter.DetachStream();
            dataWriter.Dispose();
            randomAccessStream = memRandomStream;

            return randomAccessStream;
        }

        private void RegisterForPrint()
        {
            // A new PrintDocument is made on each call, and its DocumentSource is kept for
            // OnPrintTaskSourceRequested to hand over.
            printDocument = new PrintDocument();
            printDocumentSource = printDocument.DocumentSource;

            printDocument.Paginate += CreatePrintPreviewPages;
            printDocument.GetPreviewPage += GetPrintPreviewPage;
            printDocument.AddPages += AddPrintPages;

            printMan =  PrintManagerInterop.GetForWindow(hWnd);
            // Removing the handler before adding it keeps repeated calls from subscribing twice,
            // which would raise two task requests' worth of handling.
            printMan.PrintTaskRequested -= PrintTaskRequested;
            printMan.PrintTaskRequested += PrintTaskRequested;
        }

        /// <summary>
        /// If rendering fails, the preview is invalidated instead of completing the pages.
        /// </summary>
        private async void AddPrintPages(object sender, AddPagesEventArgs e)
        {
            try
            {
                await PrepareForPrint(0, pageCount);
                ((PrintDocument)sender).AddPagesComplete();
            }
            catch
            {
                ((PrintDocument)sender).InvalidatePreview();
            }
        }

        /// <summary>
        /// Returns the inner loop's result, which is always 0.
        /// </summary>
        private async Task<int> PrepareForPrint(int startIndex, int count)
        {
            var tempfolder = ApplicationData.Current.TemporaryFolder;
            // The language override persists app-wide, so the one in force before rendering is
            // put back once the pages are rendered, even when rendering fails.
            var languageOverride = ApplicationLanguages.PrimaryLanguageOverride;
            try
            {
                var result = await PrepareForPrint(startIndex, count, tempfolder);
                tempfolder = null;
                return result;
            }
            finally
            {
                ApplicationLanguages.PrimaryLanguageOverride = languageOverride;
            }
        }

        /// <summary>
        /// Renders pages p through count - 1; for example, p = 0 and count = 3 adds pages 0, 1 and
        /// 2. Each page gets its own new Image, because every page added to the PrintDocument must
        /// be a distinct element.
        /// </summary>
        private async Task<int> PrepareForPrint(
          int p,
          int count,
          StorageFolder tempfolder)
        {
            for (int pageNumber = p; pageNumber < count; ++pageNumber)
            {
                // Set before every page is rendered; the caller restores the previous override
                // afterwards.
                ApplicationLanguages.PrimaryLanguageOverride = System.Globalization.CultureInfo.InvariantCulture.TwoLetterISOLanguageName;
                var page = pdfDocument.GetPage(uint.Parse(pageNumber.ToString()));
                double zoom = page.PreferredZoom;
                var imageStream = new InMemoryRandomAccessStream();
                var pdfPageRenderOptions = new PdfPageRenderOptions();
                // The render size is the page size times its preferred zoom; a 612 × 792 page at
                // zoom 1.0 renders at 612 × 792 pixels.
                pdfPageRenderOptions.DestinationHeight = (uint)(page.Size.Height * zoom);
                pdfPageRenderOptions.DestinationWidth = (uint)(page.Size.Width * zoom);
                await page.RenderToStreamAsync(imageStream, pdfPageRenderOptions);
                imageCtrl = new Image();
                var bitmap = new BitmapImage();
                imageStream.Seek(0);
                bitmap.SetSource(imageStream);
                imageCtrl.Source = bitmap;
                // Pixels are divided by display density to get layout units; at density 1.5 a
                // 792-pixel-high bitmap becomes 528 units high.
                imageCtrl.Height = bitmap.PixelHeight / DeviceDisplay.Current.MainDisplayInfo.Density;
                imageCtrl.Width = bitmap.PixelWidth / DeviceDisplay.Current.MainDisplayInfo.Density;
                imageStream.Dispose();
                page.Dispose();

                // Pages are added in document order, and that order is the print order.
                printDocument.AddPage(imageCtrl);
                page = null;
                imageStream = null;
            }
            return 0;
        }

        private void CreatePrintPreviewPages(
          object sender,
          PaginateEventArgs e)
        {
            var printTaskOptions = e.PrintTaskOptions;
            var printPageDescription = printTaskOptions.GetPageDescription((uint)e.CurrentPreviewPageNumber);
            // The canvases are refiled on each pagination, and the preview count is then fixed at
            // the PDF's page count whatever the page description says.
            AddOnePrintPreviewPage();
            ((PrintDocument)sender).SetPreviewPageCount(pageCount, PreviewPageCountType.Final);
        }

        private void AddOnePrintPreviewPage()
        {
            // Each canvas is stored under the page index IncludeCanvas kept in its Tag, not its
            // child index, which shifts once shown canvases leave the panel; an earlier entry for
            // that page is replaced, so repeated pagination does not throw on a duplicate key.
            for (int i = pdfDocumentPanel.Children.Count - 1; i >= 0; i--)
            {
                if (!(pdfDocumentPanel.Children[i] is Canvas canvas))
                {
                    continue;
                }

                // The current hint is applied again here, so a size set after IncludeCanvas ran
                // still reaches the preview.
                canvas.Width = _marginWidth;
                canvas.Height = _marginHeight;

                if(PrintPreviewPages.ContainsKey((int)canvas.Tag))
                {
                    PrintPreviewPages.Remove((int)canvas.Tag);
                }

                PrintPreviewPages.Add((int)canvas.Tag, canvas);
            }
        }

        /// <summary>
        /// Preview page numbers start at 1 and the dictionary keys start at 0, so preview page 1
        /// shows the canvas stored under key 0.
        /// </summary>
        private void GetPrintPreviewPage(
          object sender,
          GetPreviewPageEventArgs e)
        {
            PrintDocument printDocument = (PrintDocument)sender;
            // An element can have only one parent in XAML, so the canvas is detached from the
            // panel before the preview takes it.
            pdfDocumentPanel.Children.Remove(PrintPreviewPages[e.PageNumber - 1]);
            printDocument.SetPreviewPage(e.PageNumber, PrintPreviewPages[e.PageNumber - 1]);
        }

        /// <summary>
        /// Builds one canvas per page, each holding that page's rendered image, and tags it with
        /// its page index. The canvas has the hinted width and height, a white background and no
        /// margin.
        /// </summary>
        private async Task<int> IncludeCanvas()
        {
            // The previous document's canvases are dropped, so its pages cannot stand in for
            // this document's in the preview.
            pdfDocumentPanel.Children.Clear();
            PrintPreviewPages.Clear();
            for (int pageNumber = 0; pageNumber < pageCount; ++pageNumber)
            {
                var page = pdfDocument.GetPage(uint.Parse(pageNumber.ToString()));
                double width = _marginWidth;
                double height = _marginHeight;
                Canvas canvas = new Canvas();
                canvas.Tag = pageNumber;
                canvas.Width = width;
                canvas.Height = height;
                canvas.VerticalAlignment = VerticalAlignment.Top;
                canvas.HorizontalAlignment = HorizontalAlignment.Center;
                canvas.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                canvas.Margin = new Microsoft.UI.Xaml.Thickness(0.0, 0.0, 0.0, 0.0);
                var zoom = page.PreferredZoom;
                var imageStream = new InMemoryRandomAccessStream();
                var pdfPageRenderOptions = new PdfPageRenderOptions();
                pdfPageRenderOptions.DestinationHeight = (uint)(page.Size.Height * zoom);
                pdfPageRenderOptions.DestinationWidth = (uint)(page.Size.Width * zoom);
                await page.RenderToStreamAsync(imageStream, pdfPageRenderOptions);
                imageCtrl = new Image();
                var bitmap = new BitmapImage();
                imageStream.Seek(0);
                bitmap.SetSource(imageStream);
                imageCtrl.Source = bitmap;
                imageCtrl.Height = bitmap.PixelHeight / DeviceDisplay.Current.MainDisplayInfo.Density;
                imageCtrl.Width = bitmap.PixelWidth / DeviceDisplay.Current.MainDisplayInfo.Density;
                imageStream.Dispose();
                page.Dispose();
                // The image goes into the page's canvas, and the canvas goes into the panel that
                // AddOnePrintPreviewPage later scans.
                canvas.Children.Add(imageCtrl);
                pdfDocumentPanel.Children.Add(canvas);
                page = null;
                canvas = null;
                imageStream = null;
            }
            return 0;
        }

        private void PrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs e)
        {
            // The print task is named after the file; OnPrintTaskSourceRequested sets its source,
            // the document source captured when printing was registered, and the material size.
            printTask = e.Request.CreatePrintTask(fileName, new PrintTaskSourceRequestedHandler(OnPrintTaskSourceRequested));
            printTask.Completed += printTask_Completed;
        }

        /// <summary>
        /// Unsubscribing both handlers means the next RegisterForPrint starts with no handlers left
        /// from the finished task.
        /// </summary>
        private void printTask_Completed(PrintTask sender, PrintTaskCompletedEventArgs args)
        {
            printTask.Completed -= printTask_Completed;
            printMan.PrintTaskRequested -= PrintTaskRequested;
        }

        /// <summary>
        /// Both values are stored as given, with no unit conversion, and used directly as canvas
        /// width and height; for example, 210 and 297 give 210 × 297 canvases.
        /// </summary>
        public void SetPrintingPaperSizeHint(float widthInMm, float heightInMm, (float top, float right, float bottom, float left)? marginInMm = null)
        {
            _marginWidth = widthInMm;
            _marginHeight = heightInMm;
        }

        private async void OnPrintTaskSourceRequested(
            PrintTaskSourceRequestedArgs args)
        {
            // The deferral holds the print system until the source and options are set, since this
            // handler awaits.
            var deferral = args.GetDeferral();
            args.SetSource(printDocumentSource);
            if(!string.IsNullOrEmpty(_materialSize))
            {
                var options = printTask.Options;
                // For example, "A4-landscape" splits into "A4" and "landscape". Any other number
                // of parts falls to the branches below, and "12-inch-by-12-inch" splits into four.
                var val = _materialSize.Split("-");
                if (val.Length == 2)
                {
                    var size = val[0];
                    var orientation = val[1];
                    var standards = Enum.GetNames(typeof(PrintMediaSize));
                    // The first enum name, in declared order, that contains the size
                    // case-insensitively wins. An empty size such as "-landscape" is contained in
                    // every name, so the first non-blank name is chosen.
                    foreach (var standard in standards)
                    {
                        if (string.IsNullOrWhiteSpace(standard))
                            continue;
                        if (standard.ToUpperInvariant().Contains(size.ToUpperInvariant()))
                        {
                            options.MediaSize = (PrintMediaSize)Enum.Parse(typeof(PrintMediaSize), standard);
                            break;
                        }
                    }

                    // An empty orientation part, as in "A4-", leaves the orientation unchanged;
                    // any value other than "landscape" in any case gives portrait.
                    if (!string.IsNullOrWhiteSpace(orientation))
                    {
                        if (orientation.ToLowerInvariant().Equals("landscape"))
                        {
                            options.Orientation = PrintOrientation.Landscape;
                        }
                        else
                        {
                            options.Orientation = PrintOrientation.Portrait;
                        }
                    }
                }
                else if (_materialSize.Equals("12-inch-by-12-inch"))
                {
                    options.MediaSize = PrintMediaSize.JisB4;
                    options.Orientation = PrintOrientation.Landscape;
                }
                else
                {
                    // Any other string that does not split into two parts, such as "Letter", gets
                    // IsoA4 portrait.
                    options.MediaSize = PrintMediaSize.IsoA4;
                    options.Orientation = PrintOrientation.Portrait;
                }
                await Task.Delay(100);
            }
            deferral.Complete();
            printTask.Completed += printTask_Completed;
        }
    }
}
