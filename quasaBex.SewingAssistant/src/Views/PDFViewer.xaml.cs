/*
 * Shows a PDF from the app data "downloads" folder in a web view, and a button opens the same file
 * in the device's default app. The constructor builds the path once, and both the web view and the
 * click handler reuse it.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Extensions;

namespace quasaBex.SewingAssistant.Views;


public partial class PDFViewer : ContentView
{

    #region Properties

    private string pdfFilePath;
    public bool? flag;
    #endregion
    public PDFViewer(string fileName)
    {
        InitializeComponent();
        // For example, "a.pdf" resolves to AppDataDirectory/downloads/a.pdf.
        pdfFilePath = Path.Combine(FileSystem.AppDataDirectory, "downloads", fileName);
        LoadPdfViewer();

    }

    private void LoadPdfViewer()
    {
        pdfview.Source = new UrlWebViewSource { Url = pdfFilePath };
    }

    private async void PDF_Reader_Button_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (pdfFilePath == null)
            {
                return;
            }

            // The handler is async void, so errors from opening the file are caught here rather
            // than reaching the caller.
            await Launcher.Default.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(pdfFilePath)
            });
        }
        catch (Exception ex)
        {
            // Failures are only logged, and the user gets no message.
            Console.WriteLine(ex.ToString());
        }

    }
}
