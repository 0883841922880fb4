/*
 * Opens a ccm or eccm design received as raw bytes. After the user accepts it, the bytes either
 * replace the document on the current crafting machine canvas page or become a new crafting
 * document handed to HandleNavigation. The service properties must be set before a file arrives,
 * because both the open path and the error alerts use them. Open failures are reported through
 * alert dialogs and yield no document, so navigation follows only a successful open.
 */
using CraftingDocumentNS;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
    internal class QuasaBexFileOpener
    {
        /// <summary>
        /// Called with the newly created document when the current page is not a canvas page; it
        /// must be assigned before such a file arrives.
        /// </summary>
        internal Func<CraftingDocumentNS.ICraftingDocument, Task> HandleNavigation = null;

        internal II18n I18n { get; set; } = null;
        internal IPageDialogService PageDialogService { get; set; } = null;
        internal ILibSodium LibSodium { get; set; } = null;
        internal IMsnCryptKeys MsnCryptKeys { get; set; } = null;
        internal ICraftingLastUsedColors CraftingLastUsedColors { get; set; } = null;

        /// <summary>
        /// Schedules the work on the main thread and returns at once without awaiting it, so the
        /// caller never sees its outcome.
        /// </summary>
        internal void HandleQuasaBexDesign(byte[] data, QuasaBexDataType dataType, string filename)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                using var ms = new MemoryStream(data, writable: false);
                // Loaded a new ccm file, check if current page is already a crafting machine canvas page.
                if (!await CraftingMachineCanvasPageViewModel.ShowQuasaBexFileAcceptMessage(I18n, PageDialogService, filename))
                    return;
                if (Shell.Current.CurrentPage is Views.CraftingMachineCanvasPage cmcp)
                {
                    // Just overwrite the previous crafting document.
                    await(cmcp.BindingContext as CraftingMachineCanvasPageViewModel).InsertCCMOrECCMFileFromStream(ms, filename, dataType);
                }
                else
                {
                    // If current page is not a crafting  machine canvas page, create a new crafting document.
                    var doc = await CreateDocumentFromECCMorCCM(ms, filename, dataType);
                    // Null means the file could not be opened, so no navigation follows.
                    if (doc == null)
                        return;
                    await HandleNavigation.Invoke(doc);
                }
            });
        }

        /// <summary>
        /// Returns the opened document, or null when opening fails or the type is neither ccm nor
        /// eccm. An unmatched type leaves the switch and reaches the final return without any
        /// alert.
        /// </summary>
        private async Task<CraftingDocumentNS.ICraftingDocument> CreateDocumentFromECCMorCCM(Stream stream, string filename, QuasaBexDataType dataType)
        {
            ECCMUtilities eccm = new ECCMUtilities(PageDialogService, I18n, LibSodium, MsnCryptKeys, CraftingLastUsedColors);
            try
            {
                switch (dataType)
                {
                    case QuasaBexDataType.ccm:
                        {
                            var doc = CraftingDocument.Create();
                            try
                            {
                                // A CraftingDocumentOpenSaveException here is reported with its
                                // cause, so a newer-version file gets the specific message. Other
                                // exceptions reach the outer catch and show only the title.
                                doc.OpenCCM(stream);
                            }
                            catch (CraftingDocumentOpenSaveException openSaveException)
                            {
                                await HandleOpenError(openSaveException, filename);
                                return null;
                            }
                            var helper = new CraftingEncryptionHelper(LibSodium, MsnCryptKeys);
                            // A false result shows a warning, but the document is still returned
                            // and opened.
                            if (!doc.DecryptProtectedElements(helper))
                                await CraftingMachineCanvasPageViewModel.ShowEncryptionWarning(PageDialogService, I18n);
                            return doc;
                        }
                    case QuasaBexDataType.eccm:
                        {
                            var doc = CraftingDocument.Create();
                            // ECCMUtilities fills doc from the stream. The document is returned
                            // only for the ok result, and this method shows no alert for the other
                            // results.
                            var result = await eccm.HandleOpenECCM(stream, filename, doc);
                            return result switch
                            {
                                ECCMUtilities.HandleOpenECCMResult.ok => doc,
                                _ => null,
                            };
                        }
                }
            }  
            catch
            {
                await HandleOpenError(null, filename);
            }
            return null;
        }

        private async Task HandleOpenError(CraftingDocumentOpenSaveException openSaveException, string filename)
        {
            var title = I18n.GetStringFormat(LanguageKeys.crafting_quasabex_recv_failed_with_file, "Failed to open file {0}", filename);
            // Only a newerVersion cause shows the newer-version message. A null exception, from
            // the generic catch, or any other cause shows only the title.
            if (openSaveException?.Cause != CraftingDocumentOpenSaveException.ECause.newerVersion)
            {
                await PageDialogService.DisplayAlertAsync(title, null, I18n.GetString2(LanguageKeys.ok_button, "OK", null));
                return;
            }
            await PageDialogService.DisplayAlertAsync(title, I18n.GetString2(LanguageKeys.crafting_file_is_newer_ccm, "File is a newer version of ccm which cannot be loaded", null), I18n.GetString2(LanguageKeys.ok_button, "OK", null));
        }
    }
}
