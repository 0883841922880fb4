/*
 * Turns vault search results into file card view models and builds the album tree for the vault
 * library, and also renames, deletes and downloads vault files. Each public search method calls
 * PerformSearch sorted by last modified, newest first; the calls differ only in page, keyword,
 * album filter, file types and two flags. Every returned file goes through
 * CreateFileCardFromSearchResult, which maps the raw type string to VaultRecognizedFileTypes and
 * derives the support flag, icon, label, sizes and relative date from it. Only FetchRecentFiles
 * and GetAlbumsTree call InitializeAsync before talking to the vault.
 */
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Models.Vault;
using System.Collections.ObjectModel;
using Cyvarix.Crafting.Models;
using quasaBex.App.Shared.Models;
using UglyToad.PdfPig.Content;
using System.IO;

namespace Cyvarix.Crafting.Services
{
    /// <summary>
    /// This service is responsible for fetching Files from the cloud vault
    /// </summary>
    public class VaultFileService : IVaultFileService
    {
        #region "Members"

        /// <summary>
        /// Ids of the fixed albums that GetAlbumsTree puts ahead of the vault's own albums;
        /// ALLDESIGNS also becomes the parent of any vault album that arrives without a parent id.
        /// </summary>
        private const string RECENT = "RECENT";
        private const string STARRED = "STARRED";
        private const string TRASH = "TRASH";
        private const string ALLDESIGNS = "ALLDESIGNS";
        private const string UNSORTED = "UNSORTED";

        private readonly IPreferences _preferences;
        private readonly IVault2API _vault2API;
        private readonly II18n _i18n;

        /// <summary>
        /// Classification that GetVaultRecognizedFileType produces from a file's type string; the
        /// support flag, card icon, type label and crafting flag are all chosen from it, and any
        /// unknown type string ends up as Stitches.
        /// </summary>
        private enum VaultRecognizedFileTypes
        {
            Embroidery,
            EmbroideryEncrypted,
            Bmp,
            Images,
            Stitches,
            ProjectCreatorFiles,
            VectorImages,
            CraftingProjects,
            CraftingProjectsEncrypted,
            PdfType,
            UnsupportedFileTypes,
        }

        /// <summary>
        /// Preference holding the unit choice; it defaults to "mm" when unset, and any value other
        /// than "mm" makes sizes format as inches.
        /// </summary>
        private const string CraftingUnitsKey = "unit_Crafting";

        #endregion


        #region "Constructor"

        public VaultFileService(IPreferences preferences, IVault2API vaultApi, II18n i18n)
        {
            _preferences = preferences;
            _vault2API = vaultApi;
            _i18n = i18n;
        }

        /// <summary>
        /// Returns one page of files of the given types across the whole vault, newest first, plus
        /// the server's totalCount, which is the match total for paging rather than this page's
        /// length; a null search result gives an empty list and 0.
        /// </summary>
        public async Task<(IEnumerable<FileCardViewModel>, int)> FetchRecentFiles(List<string> fileTypes, int page = 0)
        {
            List<FileCardViewModel> fileCardModelList = new List<FileCardViewModel>();
            await _vault2API.InitializeAsync();
            VaultSearchResult result = await _vault2API.PerformSearch(page, SortBy.LastModified, SortDirection.Descending, false, "", null, fileTypes, false);
            if (result != null)
            {
                if (result.results?.Count > 0)
                {
                    // The unit preference is read once per page, so every card on a page uses the
                    // same unit.
                    var isMm = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                    foreach (var file in result.results)
                    {
                        fileCardModelList.Add(CreateFileCardFromSearchResult(file, isMm));
                    }
                }
            }
            return (fileCardModelList, result?.totalCount ?? 0);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the album tree from four fixed albums plus the vault's albums and returns only
        /// the root nodes, each holding its children in ChildAlbums.
        /// </summary>
        public async Task<List<AlbumWithTags>> GetAlbumsTree()
        {
            try
            {
                // Unsorted hangs under All Files through parentViewId, while Recent, Starred and
                // All Files have no parent and so become roots.
                List<AlbumWithTags> albums = new List<AlbumWithTags>()
                {
                    new AlbumWithTags() { id = RECENT, AlbumType = AlbumTypes.Recent, name = _i18n.GetString2(LanguageKeys.common_label_recent, "Recent") },
                    new AlbumWithTags() { id = STARRED, AlbumType = AlbumTypes.Starred, name = _i18n.GetString2(LanguageKeys.vault_album_starred, "Starred") },
                    new AlbumWithTags() { id = ALLDESIGNS, AlbumType = AlbumTypes.AllDesigns, name = _i18n.GetString2(LanguageKeys.vault_album_all_designs, "All Files") },
                    new AlbumWithTags() { id = UNSORTED, parentViewId = ALLDESIGNS, AlbumType = AlbumTypes.WithoutAlbums, name = _i18n.GetString2(LanguageKeys.vault_album_unsorted, "Unsorted") }
                };

                await _vault2API.InitializeAsync();
                AlbumResponse vaultAlbums = await _vault2API.GetAlbums();
                // Views is null-checked but the response itself is not; a null response throws
                // here and the catch below returns an empty list.
                if (vaultAlbums.Views != null
                    && vaultAlbums.Views.Count > 0)
                {
                    foreach (AlbumWithTags album in vaultAlbums.Views)
                    {
                        // Vault albums are copied into new objects typed as Album; an album with
                        // no parent id is placed under All Files, so every vault album ends up
                        // below a fixed root.
                        albums.Add(new AlbumWithTags()
                        {
                            AlbumType = AlbumTypes.Album,
                            id = album.id,
                            isSystemDefined = album.isSystemDefined,
                            name = album.name,
                            parentViewId = String.IsNullOrEmpty(album.parentViewId) ? ALLDESIGNS : album.parentViewId,
                            tags = album.tags
                        });
                    }
                }
                return BuildTreeAndReturnRootNodes(albums);
            }
            catch (Exception e)
            {
                // Any failure in initialising, fetching or building drops the whole tree, fixed
                // albums included, and the caller gets an empty list.
                Console.WriteLine(e.Message);

                return new List<AlbumWithTags>();
            }
        }

        /// <summary>
        /// Keyword search over the given file types for one page; unlike the other search methods
        /// it returns the cards without a total count.
        /// </summary>
        public async Task<ObservableCollection<FileCardViewModel>> GetFileCards(string searchKeyword, List<string> fileTypes, int pageIndex)
        {
            List<FileCardViewModel> fileCardModelList = new List<FileCardViewModel>();
            VaultSearchResult result = await _vault2API.PerformSearch(pageIndex, SortBy.LastModified, SortDirection.Descending, false, searchKeyword, null, fileTypes, false);
            if (result != null)
            {
                if (result.results?.Count > 0)
                {
                    var isMm = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                    foreach (var file in result.results)
                    {
                        fileCardModelList.Add(CreateFileCardFromSearchResult(file, isMm));
                    }
                }
            }
            return new ObservableCollection<FileCardViewModel>(fileCardModelList);
        }

        /// <summary>
        /// Abbreviated month name, two-digit day and four-digit year, formatted with the current
        /// culture.
        /// </summary>
        private string MonthDayYear => "MMM dd, yyyy";
        /// <summary>
        /// Builds one card from a search result; isMm picks millimetres or inches for the width and
        /// height text.
        /// </summary>
        private FileCardViewModel CreateFileCardFromSearchResult(FileDetails file, bool isMm)
        {
            FileCardViewModel fileCardModel = new FileCardViewModel();

            // If any step throws, the catch logs it and the blank card created above is returned,
            // so the page still holds a card for the file, only with default values.
            try
            {
                // Type matching is exact and case-sensitive. A file without a type is matched as
                // an empty type, so it falls into Stitches like any unknown type.
                var fileType = GetVaultRecognizedFileType(file.type ?? "");
                var isFileSupported = GetVaultSupportedFileType(fileType);
                var heightMm = file.heightInMm;
                var widthMm = file.widthInMm;
                var techniques = file.techniques;
                // High precision is used for both dimensions; only the unit depends on isMm.
                var precision = StringHelpers.MmOrInchPrecision.high;
                var heightString = StringHelpers.FormatNumberAsMmOrInch(heightMm, precision, isMm);
                var widthString = StringHelpers.FormatNumberAsMmOrInch(widthMm, precision, isMm);
                var translatedTechniques = GetCraftingTechniques(techniques);
                
                // FileName adds the type back as an extension only when the type is not null,
                // LayersNumber is always "1", a missing thumbnail becomes an empty string, and
                // ModifiedDateTime uses a 24-hour clock.
                fileCardModel = new FileCardViewModel()
                {
                    IsSupported = isFileSupported,
                    FileId = file.id,
                    Title = file.name,
                    IsSelected = false,
                    ModifiedDate = file.lastModified.ToString(MonthDayYear),
                    FileName = file.type == null? file.name : file.name + "." + file.type,
                    FolderPath = file.FolderPath,
                    ModifiedDateAsText = GetLastModifiedString(file.lastModified),
                    ModifiedDateTime = file.lastModified.ToString("MM/dd/yyyy HH:mm"),
                    DesignSymbol = GetDesignSymbolByType(fileType),
                    Type = file.type,
                    FileType = GetFileNameByType(fileType),
                    HeightMm = heightString,
                    WidthMm = widthString,
                    IsCraftingFile = IsCraftingFileType(fileType),
                    Techniques = translatedTechniques.ToList(),
                    LayersNumber = "1",
                    FileSize = GetFileSize(file.size),
                    ImageSourceOrURI = file.ThumbnailURL == null ? "" : file.ThumbnailURL,
                    Source = Source.Remote,
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error " + ex.Message);
            }

            return fileCardModel;
        }

        /// <summary>
        /// Lists one page of a single album by passing its id as the only album filter and no
        /// file-type filter.
        /// </summary>
        public async Task<(ObservableCollection<FileCardViewModel>, int)> GetFileCardsById(string albumId, int page = 0)
        {
            List<FileCardViewModel> fileCardModelList = new List<FileCardViewModel>();
            VaultSearchResult result = await _vault2API.PerformSearch(page, SortBy.LastModified, SortDirection.Descending, false, "", new List<string> { albumId }, null, false);
            return (ConvertVaultApiResponse(fileCardModelList, result), result?.totalCount ?? 0);
        }

        /// <summary>
        /// Appends a card for each result to the list it is given and wraps that list in an
        /// ObservableCollection; a null result or an empty results list gives an empty collection.
        /// </summary>
        private ObservableCollection<FileCardViewModel> ConvertVaultApiResponse(List<FileCardViewModel> fileCardModelList, VaultSearchResult vaultAlbums)
        {
            if (vaultAlbums?.results?.Count > 0)
            {
                var isMm = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                foreach (FileDetails vaultFile in vaultAlbums.results)
                {
                    fileCardModelList.Add(CreateFileCardFromSearchResult(vaultFile, isMm));
                }
            }
            return new ObservableCollection<FileCardViewModel>(fileCardModelList);
        }

        /// <summary>
        /// This method will trigger the api to load the unsorted files
        /// </summary>
        /// <returns>ObservableCollection { FileCardViewModel }</returns>
        public async Task<(ObservableCollection<FileCardViewModel>, int)> GetUnsortedFileCards(List<string> fileTypes, int page = 0)
        {
            // The final PerformSearch argument is true only here; otherwise this call matches the
            // recent-files search.
            List<FileCardViewModel> fileCardModelList = new List<FileCardViewModel>();
            VaultSearchResult result = await _vault2API.PerformSearch(page, SortBy.LastModified, SortDirection.Descending, false, "", null, fileTypes, true);

            return (ConvertVaultApiResponse(fileCardModelList, result), result?.totalCount ?? 0);
        }

        /// <summary>
        /// This method will trigger the api to load the starred files
        /// </summary>
        /// <returns>ObservableCollection { FileCardViewModel }</returns>
        public async Task<(ObservableCollection<FileCardViewModel>, int)> GetStarredFileCards(List<string> fileTypes, int page = 0)
        {
            // The fourth PerformSearch argument is true only here, which is what sets this search
            // apart from the recent-files search.
            List<FileCardViewModel> fileCardModelList = new List<FileCardViewModel>();
            VaultSearchResult result = await _vault2API.PerformSearch(page, SortBy.LastModified, SortDirection.Descending, true, "", null, fileTypes, false);
            return (ConvertVaultApiResponse(fileCardModelList, result), result?.totalCount ?? 0);
        }

        #endregion

        #region "Private Methods"
        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or reaches tb, then floors it; for
        /// example 1,536,000 bytes becomes 1500 kb, then 1.46 mb, shown as "1 mb". Larger sizes
        /// stay in tb, so 2^50 bytes shows as "1024 tb".
        /// </summary>
        private string GetFileSize(long bytes)
        {
            string[] sizes = { "bytes", "kb", "mb", "gb", "tb" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // Flooring before formatting keeps a value like 1023.9 kb as "1023 kb" instead of F0
            // rounding it up to "1024 kb".
            return String.Format("{0:F0} {1}", Math.Floor(len), sizes[order]);
        }

        /// <summary>
        /// True only for ccm and eccm files.
        /// </summary>
        private bool IsCraftingFileType(VaultRecognizedFileTypes type)
        {
            if (type == VaultRecognizedFileTypes.CraftingProjects || type == VaultRecognizedFileTypes.CraftingProjectsEncrypted) { return true;}
            return false;
        }

        /// <summary>
        /// Maps technique names to tab icons in the order of the map, not of the input list; names
        /// match exactly and case-sensitively, and names not in the map are ignored. A null
        /// techniques list throws on the first check, and that sends the whole card to the blank
        /// card in CreateFileCardFromSearchResult.
        /// </summary>
        private IEnumerable<CraftingTechniques> GetCraftingTechniques(List<string> techniques)
        {
            List<CraftingTechniques> result = new List<CraftingTechniques>();
            List<(string, CraftingTechniques)> techniquesMap = new List<(string, CraftingTechniques)>
            {
                (("print"), new CraftingTechniques(){ Icon = FontIcons.Tab_print }),
                (("printing"), new CraftingTechniques(){ Icon = FontIcons.Tab_print }),
                (("pen"), new CraftingTechniques(){ Icon = FontIcons.Tab_pen }),
                (("deboss"), new CraftingTechniques(){ Icon = FontIcons.Tab_deboss }),
                (("score"), new CraftingTechniques(){ Icon = FontIcons.Tab_score }),
                (("engrave"), new CraftingTechniques(){ Icon = FontIcons.Tab_engrave }),
                (("cut"), new CraftingTechniques(){ Icon = FontIcons.Tab_cut }),
                (("perforated-cut"), new CraftingTechniques(){ Icon = FontIcons.Tab_perforated_cut }),
                (("guide"), new CraftingTechniques(){ Icon = FontIcons.Tab_guide })
            };
            foreach (var technique in techniquesMap)
            {
                // The count is checked before each entry, so at most five icons are returned; the
                // sixth match makes the loop stop.
                if (result.Count() > 4) { break; }
                if (!result.Contains(technique.Item2) && techniques.Contains(technique.Item1))
                {
                        result.Add(technique.Item2);
                }   
            }

            return result;
        }

        /// <summary>
        /// Only ccm, eccm, svg, jpg, jpeg, png and pdf count as supported; bmp and embroidery
        /// formats do not, even though they get their own icons.
        /// </summary>
        private bool GetVaultSupportedFileType(VaultRecognizedFileTypes recognizedFileType)
        {
            if (recognizedFileType == VaultRecognizedFileTypes.CraftingProjects ||
                recognizedFileType == VaultRecognizedFileTypes.VectorImages ||
                recognizedFileType == VaultRecognizedFileTypes.Images ||
                recognizedFileType == VaultRecognizedFileTypes.CraftingProjectsEncrypted ||
                recognizedFileType == VaultRecognizedFileTypes.PdfType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive Equals, so "PNG" or "Pdf" fall through to Stitches; a null
        /// type would throw, which is why the caller passes "" in its place.
        /// </summary>
        private VaultRecognizedFileTypes GetVaultRecognizedFileType(string type)
        {
            if (type.Equals("vp3") ||
                type.Equals("vp4") ||
                type.Equals("xxx") ||
                type.Equals("jef") ||
                type.Equals("exp") ||
                type.Equals("dst") ||
                type.Equals("pec") ||
                type.Equals("vip") ||
                type.Equals("hus") ||
                type.Equals("art") ||
                type.Equals("sew") ||
                type.Equals("shv"))
            {
                return VaultRecognizedFileTypes.Embroidery;
            }
            else if (type.Equals("evp3") ||
                type.Equals("evp4"))
            {
                return VaultRecognizedFileTypes.EmbroideryEncrypted;
            }
            else if (type.Equals("bmp"))
            {
                return VaultRecognizedFileTypes.Bmp;
            }
            else if (type.Equals("jpg") ||
                type.Equals("jpeg") ||
                type.Equals("png"))
            {
                return VaultRecognizedFileTypes.Images;
            }
            else if (type.Equals("proj") || type.Equals("hqv"))
            {
                return VaultRecognizedFileTypes.ProjectCreatorFiles;
            }
            else if (type.Equals("svg"))
            {
                return VaultRecognizedFileTypes.VectorImages;
            }
            else if (type.Equals("ccm"))
            {
                return VaultRecognizedFileTypes.CraftingProjects;
            }
            else if (type.Equals("eccm"))
            {
                return VaultRecognizedFileTypes.CraftingProjectsEncrypted;
            }
            else if (type.Equals("pdf"))
            {
                return VaultRecognizedFileTypes.PdfType;
            }
            else
            {
                return VaultRecognizedFileTypes.Stitches;
            }
        }

        /// <summary>
        /// Returns a localized label with an English fallback; Bmp and Images share one key,
        /// PdfType and UnsupportedFileTypes share another, and CraftingProjectsEncrypted falls to
        /// the default arm and gets an empty string.
        /// </summary>
        private string GetFileNameByType(VaultRecognizedFileTypes type)
        {
            return type switch
            {
                VaultRecognizedFileTypes.Embroidery => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_embriodery, "Embriodery"),
                VaultRecognizedFileTypes.EmbroideryEncrypted => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_embriodery_encrypted, "Embriodery Encrypted"),
                VaultRecognizedFileTypes.Bmp => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_images, "Images"),
                VaultRecognizedFileTypes.Images => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_images, "Images"),
                VaultRecognizedFileTypes.Stitches => _i18n.GetString2(LanguageKeys.monitor_stitches, "Stiches"),
                VaultRecognizedFileTypes.ProjectCreatorFiles => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_project_creator_files, "Project Creator Files"),
                VaultRecognizedFileTypes.VectorImages => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_vector_images, "Vector Images"),
                VaultRecognizedFileTypes.CraftingProjects => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_crafting_projects, "Crafting Projects"),
                VaultRecognizedFileTypes.PdfType => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_unsupported_file_types, "PDFs"),
                VaultRecognizedFileTypes.UnsupportedFileTypes => _i18n.GetString2(LanguageKeys.vault_file_service_file_type_unsupported_file_types, "PDFs"),
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Measures against the local DateTime.Now in fixed buckets: under 60 minutes, under 24
        /// hours, under 2 days, then whole days with the fraction dropped, so 3.7 days reads
        /// "Modified 3 days ago". A time in the future gives a negative span and lands in the
        /// minutes bucket.
        /// </summary>
        private string GetLastModifiedString(DateTime lastModified)
        {
            var timeSpan = DateTime.Now - lastModified;
            if (timeSpan.TotalMinutes < 60)
            {
                return _i18n.GetString2(LanguageKeys.vault_file_service_last_modified_minutes_ago, "Modified minutes ago");
            }
            else if (timeSpan.TotalHours < 24)
            {
                return _i18n.GetString2(LanguageKeys.vault_file_service_modified_hours_ago, "Modified hours ago");
            }
            else if (timeSpan.TotalDays < 2)
            {
                return _i18n.GetString2(LanguageKeys.vault_file_service_modified_day_ago, "Modified 1 day ago");
            }
            else
            {
                return String.Format(_i18n.GetString2(LanguageKeys.vault_file_service_modified_days_ago, "Modified {0} days ago"), (int)timeSpan.TotalDays);
            }
        }

        /// <summary>
        /// Encrypted and plain variants share icons, and Stitches, which covers every unknown type,
        /// gets the collection icon through the default case.
        /// </summary>
        private string GetDesignSymbolByType(VaultRecognizedFileTypes type)
        {
            switch (type)
            {
                case VaultRecognizedFileTypes.Embroidery:
                    return FontIcons.Card_label_embroidery;
                case VaultRecognizedFileTypes.EmbroideryEncrypted:
                    return FontIcons.Card_label_embroidery;
                case VaultRecognizedFileTypes.VectorImages:
                    return FontIcons.Card_label_svg;
                case VaultRecognizedFileTypes.Bmp:
                    return FontIcons.Card_label_image;
                case VaultRecognizedFileTypes.Images:
                    return FontIcons.Card_label_image;
                case VaultRecognizedFileTypes.ProjectCreatorFiles:
                    return FontIcons.Card_label_project;
                case VaultRecognizedFileTypes.CraftingProjects:
                    return FontIcons.Card_label_crafting_file;
                case VaultRecognizedFileTypes.CraftingProjectsEncrypted:
                    return FontIcons.Card_label_crafting_file;
                case VaultRecognizedFileTypes.PdfType:
                    return FontIcons.Card_label_pdf;
                case VaultRecognizedFileTypes.UnsupportedFileTypes:
                    return FontIcons.Card_label_pdf;
                default:
                    return FontIcons.Card_label_collecion;
            }
        }

        #endregion

        #region "Vault Service Functions"

        /// <summary>
        /// Sorts the flat list, links each album to its parent by id and returns the albums with no
        /// parent id; children join ChildAlbums in sorted order. The method adds to the ChildAlbums
        /// of the objects it is given, so it relies on getting fresh objects on each call.
        /// </summary>
        private List<AlbumWithTags> BuildTreeAndReturnRootNodes(List<AlbumWithTags> flatItems)
        {
            if (flatItems.Count > 0)
            {
                // Albums sort first by AlbumType, then WithoutAlbums ahead of the others of the
                // same type, then by name.
                flatItems = flatItems.OrderBy(p => p.AlbumType)
                .ThenByDescending(p => p.AlbumType == AlbumTypes.WithoutAlbums)
                .ThenBy(p => p.name).ToList();
                var childrenNodes = new List<AlbumWithTags>();
                foreach (var item in flatItems)
                {
                    // An album whose parent id is not in the list is dropped; because this check
                    // runs against the full list, an album whose parent was itself dropped stays
                    // here but then is neither attached nor a root, so it does not appear.
                    if (String.IsNullOrEmpty(item.parentViewId) || flatItems.Any(p => p.id == item.parentViewId))
                    {
                        childrenNodes.Add(item);
                    }
                }
                // With duplicate ids the lookup groups them, and FirstOrDefault attaches children
                // only to the first one in sort order.
                var lookup = childrenNodes.ToLookup(i => i.id);
                foreach (var item in childrenNodes)
                {
                    if (!String.IsNullOrEmpty(item.parentViewId))
                    {
                        var parentNode = lookup[item.parentViewId].FirstOrDefault();
                        if (parentNode != null)
                        {
                            parentNode.ChildAlbums.Add(item);
                        }
                    }
                }

                // In GetAlbumsTree's input only Recent, Starred and All Files have no parent id,
                // so they are the roots.
                return childrenNodes.Where(i => string.IsNullOrEmpty(i.parentViewId)).ToList();
            }
            else
            {
                return flatItems;
            }

        }

        /// <summary>
        /// Renames the file in the vault and, on success, updates the passed card in place and
        /// returns it; a null response from RenameFile means failure, and the card is left
        /// untouched. ModifiedDateTime is not updated.
        /// </summary>
        public async Task<(bool, FileCardViewModel)> UpdateFileCard(FileCardViewModel fileCard, string updatedFileName)
        {
            if (await _vault2API.RenameFile(fileCard.FileId, updatedFileName) == null)
            {
                return (false, null);
            }
            var now = DateTime.Now;
            fileCard.Title = updatedFileName;
            fileCard.FileName = fileCard.Type == null ? updatedFileName : $"{updatedFileName}.{fileCard.Type}";
            fileCard.ModifiedDate = now.ToString(MonthDayYear);
            fileCard.ModifiedDateAsText = GetLastModifiedString(now);
            return (true, fileCard);
        }

        /// <summary>
        /// Passes the vault's delete result straight through; the card object itself is not
        /// changed.
        /// </summary>
        public async Task<bool> DeleteFileCard(FileCardViewModel fileCard)
        {
            return await _vault2API.DeleteFile(fileCard.FileId);
        }

        /// <summary>
        /// Returns whether the download succeeded, whether the file was written, and the cache path
        /// and file name; the path is returned even when both flags are false.
        /// </summary>
        public async Task<(bool, bool, string, string)> DownloadAndCacheFileCard(FileCardViewModel fileCard)
        {
            var fetchSuccess = false;
            var cachedSuccess = false;
            // Every file in the top level of the cache directory is deleted before each download,
            // so only one downloaded file stays there; subfolders are not touched.
            PerformCacheCleanup();
            // If removing invalid characters leaves nothing, the localized "Untitled" is used
            // instead, so the path never ends in an empty name.
            var fileName = StringHelpers.RemoveInvalidFileNameChars(fileCard.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled");
            }
            var rootFolder = FileSystem.CacheDirectory;
            var filePath = Path.Combine(rootFolder, fileName);
            // A file already at the path is reused as is: both flags stay false and nothing is
            // downloaded.
            if (File.Exists(filePath))
            {
                return (fetchSuccess, cachedSuccess, filePath, fileName);
            }
            // A null download leaves both flags false; nothing is written at the returned path.
            var fileData = await _vault2API.GetFileFromVault(fileCard.FileId);
            if (fileData == null) {
                return (fetchSuccess, cachedSuccess, filePath, fileName);
            }
            fetchSuccess = true;
            // A failed write leaves fetchSuccess true and cachedSuccess false, so the caller can
            // tell a failed fetch from a failed save.
            if (CheckDirectoryAndSaveFile(filePath, fileData))
            {
                cachedSuccess = true;
            }
            return (fetchSuccess, cachedSuccess, filePath, fileName);
        }
        /// <summary>
        /// Exceptions from deleting a file are not caught here and pass out through
        /// DownloadAndCacheFileCard.
        /// </summary>
        private void PerformCacheCleanup()
        {
            var roots = Directory.GetFiles(FileSystem.CacheDirectory);
            foreach (var root in roots)
            {
               if (File.Exists(root))
               {
                  File.Delete(root);
               }
            }
        }

        /// <summary>
        /// Creates the parent folder if it is missing and writes the bytes, replacing any existing
        /// file; every exception is swallowed and reported only as false.
        /// </summary>
        private bool CheckDirectoryAndSaveFile(string path, byte[] fileData)
        {
            try
            {
                string folderPath = System.IO.Path.GetDirectoryName(path);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                File.WriteAllBytes(path, fileData);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion
    }
}
