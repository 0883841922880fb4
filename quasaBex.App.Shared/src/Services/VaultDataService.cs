/*
 * Serves vault data to the app by wrapping an IVaultAPIService. The search methods pass paging,
 * file-type and album filters to PerformSearch. GetAlbumsTree merges four fixed system albums with
 * the server's albums into a parent/child tree. The file-card methods rename, delete and download
 * files; a download first runs PerformCacheCleanup, which empties the cache directory, and then
 * writes the fetched bytes to one cache file named after the card. The remaining methods map
 * lower-case extensions to VaultRecognizedFileTypes, and those types to display labels and
 * FontIcons glyphs. FetchRecentFiles and GetAlbumsTree call InitializeAsync on the API before
 * using it; the other calls do not.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Models.Vault;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.Networking;

namespace quasaBex.App.Shared.Services
{
    public class VaultDataService : IVaultDataService
    {
        /// <summary>
        /// Ids of the fixed system albums built in GetAlbumsTree. ALLDESIGNS is also the parent Id
        /// of Unsorted and of any server album without a parent, so those albums nest under "All
        /// Files".
        /// </summary>
        private const string RECENT = "RECENT";
        private const string STARRED = "STARRED";
        private const string TRASH = "TRASH";
        private const string ALLDESIGNS = "ALLDESIGNS";
        private const string UNSORTED = "UNSORTED";

        private readonly IPreferences _preferences;
        private readonly IVaultAPIService _vault2API;

        public VaultDataService(IPreferences preferences, IVaultAPIService vaultApi)
        {
            _preferences = preferences;
            _vault2API = vaultApi;
        }

        /// <summary>
        /// Returns one page of results sorted by last-modified date, newest first, with no keyword
        /// or album filter. InitializeAsync is awaited before every search.
        /// </summary>
        public async Task<VaultSearchResponseData> FetchRecentFiles(List<string> fileTypes, CancellationToken cancellationToken = default, int page = 0)
        {
            await _vault2API.InitializeAsync();
            return await _vault2API.PerformSearch(cancellationToken, page, SortBy.LastModified, SortDirection.Descending, false, string.Empty, null, fileTypes);
        }

        /// <summary>
        /// The fixed Recent, Starred, All Files and Unsorted entries always appear. Server albums
        /// are added only when the device reports internet access, so offline the tree holds just
        /// the fixed entries.
        /// </summary>
        public async Task<List<AlbumWithTags>> GetAlbumsTree()
        {
            List<AlbumWithTags> albums = new List<AlbumWithTags>()
            {
                new AlbumWithTags {Id=RECENT,AlbumType = AlbumTypes.Recent,  Name = "Recent" },
                new AlbumWithTags {Id=STARRED, AlbumType = AlbumTypes.Starred, Name = "Starred"},
                new AlbumWithTags {Id= ALLDESIGNS, AlbumType=AlbumTypes.AllDesigns, Name="All Files"},
                 new AlbumWithTags {Id= UNSORTED, ParentViewId=ALLDESIGNS, AlbumType = AlbumTypes.WithoutAlbums, Name = "Unsorted" },
             };
            try
            {

                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    await _vault2API.InitializeAsync();
                    AlbumResponse albumResponse = await _vault2API.GetAlbums();

                    if (albumResponse.Views != null && albumResponse.Views.Count > 0)
                    {
                        foreach (var album in albumResponse.Views)
                        {
                            // Each server album becomes an Album entry. An empty or null
                            // ParentViewId is replaced by ALLDESIGNS, so a top-level album such as
                            // "Quilts" becomes a child of "All Files" rather than a root.
                            albums.Add(new AlbumWithTags
                            {
                                AlbumType = AlbumTypes.Album,
                                Id = album.Id,
                                IsSystemDefined = album.IsSystemDefined,
                                Name = album.Name,
                                ParentViewId = string.IsNullOrEmpty(album.ParentViewId) ? ALLDESIGNS : album.ParentViewId,
                                Tags = album.Tags
                            });
                        }
                    }
                }

                return BuildTreeAndReturnRootNodes(albums);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // On any failure, the server albums added so far are discarded and the tree is
                // rebuilt from the fixed entries only. The caller still gets Recent, Starred and
                // All Files, with Unsorted beneath All Files.
                return BuildTreeAndReturnRootNodes(albums.Where(a => a.AlbumType != AlbumTypes.Album).ToList());
            }
        }

        public async Task<VaultSearchResponseData> GetFileCards(string searchKeyword, List<string> fileTypes, int pageIndex, CancellationToken cancellationToken = default)
        {
            // Keyword search over the given file types at the given page. The caller's token is
            // passed on, and unlike FetchRecentFiles no InitializeAsync call is made first.
            return await _vault2API.PerformSearch(cancellationToken: cancellationToken, pageIndex, searchKeyword: searchKeyword, fileTypes: fileTypes);
        }

        /// <summary>
        /// This method and the unsorted and starred searches below pass a fresh CancellationToken,
        /// which can never be cancelled. Each one filters by a single criterion: album Id, files
        /// without albums, or the starred flag.
        /// </summary>
        public async Task<VaultSearchResponseData> GetFileCardsById(string albumId, int page = 0)
        {
            return await _vault2API.PerformSearch(new CancellationToken(), page, albums: new List<string> { albumId });
        }

        public async Task<VaultSearchResponseData> GetUnsortedFileCards(List<string> fileTypes, int page = 0)
        {
            return await _vault2API.PerformSearch(new CancellationToken(), page, fileTypes: fileTypes, includeFilesWithoutAlbums: true);
        }

        public async Task<VaultSearchResponseData> GetStarredFileCards(List<string> fileTypes, int page = 0)
        {
            return await _vault2API.PerformSearch(cancellationToken: new CancellationToken(), page, isStarred: true, fileTypes: fileTypes);
        }

        /// <summary>
        /// True for both the plain and the encrypted crafting-project types.
        /// </summary>
        private bool IsCraftingFileType(VaultRecognizedFileTypes type)
        {
            return type == VaultRecognizedFileTypes.CraftingProjects || type == VaultRecognizedFileTypes.CraftingProjectsEncrypted;
        }

        /// <summary>
        /// Maps technique names to tab icons in the order of the fixed option table, not the order
        /// of techniques. Matching uses List.Contains, so it is exact and case-sensitive. At most
        /// five icons are returned.
        /// </summary>
        private IEnumerable<VaultFileTypeIcon> GetVaultFileTypes(List<string> techniques)
        {
            var fileTypes = new List<VaultFileTypeIcon>();
            var options = new[]
            {
                ("print", new VaultFileTypeIcon { Icon = FontIcons.Tab_print }),
                ("printing", new VaultFileTypeIcon { Icon = FontIcons.Tab_print }),
                ("pen", new VaultFileTypeIcon { Icon = FontIcons.Tab_pen }),
                ("deboss", new VaultFileTypeIcon { Icon = FontIcons.Tab_deboss }),
                ("score", new VaultFileTypeIcon { Icon = FontIcons.Tab_score }),
                ("engrave", new VaultFileTypeIcon { Icon = FontIcons.Tab_engrave }),
                ("cut", new VaultFileTypeIcon { Icon = FontIcons.Tab_cut }),
                ("perforated-cut", new VaultFileTypeIcon { Icon = FontIcons.Tab_perforated_cut }),
                ("guide", new VaultFileTypeIcon { Icon = FontIcons.Tab_guide })
            };
            foreach (var option in options)
            {
                // The check runs before each add, so once five icons are collected the remaining
                // options are skipped.
                if (fileTypes.Count() > 4)
                {
                    break;
                }
                if(!fileTypes.Contains(option.Item2) &&  techniques.Contains(option.Item1) )
                {
                    fileTypes.Add(option.Item2);
                }
            }

            return fileTypes;
        }

        /// <summary>
        /// True only for crafting projects (plain and encrypted), vector images and the JPEG/PNG
        /// Images type. Bmp returns false even though it shares the "Images" label.
        /// </summary>
        private bool GetVaultSupportedFileType(VaultRecognizedFileTypes recognizedFileType)
        {
            return recognizedFileType == VaultRecognizedFileTypes.CraftingProjects ||
                 recognizedFileType == VaultRecognizedFileTypes.VectorImages ||
                 recognizedFileType == VaultRecognizedFileTypes.Images ||
                 recognizedFileType == VaultRecognizedFileTypes.CraftingProjectsEncrypted;
        }

        /// <summary>
        /// Maps a file extension to its category by exact, case-sensitive comparison, so the input
        /// must be lower-case with no leading dot. "svg" gives VectorImages, but "SVG" or ".svg"
        /// falls through to the last branch. Any unrecognised extension becomes Stitches, and a
        /// null type throws when Equals is called on it.
        /// </summary>
        public VaultRecognizedFileTypes GetVaultRecognizedFileType(string type)
        {
            VaultRecognizedFileTypes result;
            if (type.Equals("vp3") || type.Equals("vp4") || type.Equals("manifest") || type.Equals("jef") || type.Equals("exp") || type.Equals("dst") || type.Equals("pec") || type.Equals("vip") || type.Equals("hus") || type.Equals("art") || type.Equals("sew") || type.Equals("shv"))
                result = VaultRecognizedFileTypes.Embroidery;
            else if (type.Equals("evp3") || type.Equals("evp4"))
                result = VaultRecognizedFileTypes.EmbroideryEncrypted;
            else if (type.Equals("bmp"))
                result = VaultRecognizedFileTypes.Bmp;
            else if (type.Equals("jpg") || type.Equals("jpeg") || type.Equals("png"))
                result = VaultRecognizedFileTypes.Images;
            else if (type.Equals("proj") || type.Equals("hqv"))
                result = VaultRecognizedFileTypes.ProjectCreatorFiles;
            else if (type.Equals("svg"))
                result = VaultRecognizedFileTypes.VectorImages;
            else if (type.Equals("ccm"))
                result = VaultRecognizedFileTypes.CraftingProjects;
            else if (type.Equals("eccm"))
                result = VaultRecognizedFileTypes.CraftingProjectsEncrypted;
            else if (type.Equals("pdf"))
                result = VaultRecognizedFileTypes.UnsupportedFileTypes;
            else if (type.Equals("qpf"))
                result = VaultRecognizedFileTypes.Quilting;
            else
                result = VaultRecognizedFileTypes.Stitches;

            return result;
        }

        /// <summary>
        /// Returns a display label per category. Bmp and Images share "Images";
        /// CraftingProjectsEncrypted, Quilting and any other value get an empty string.
        /// </summary>
        private string GetFileNameByType(VaultRecognizedFileTypes type)
        {
            switch (type)
            {
                case VaultRecognizedFileTypes.Embroidery:
                    return "Embriodery";
                case VaultRecognizedFileTypes.EmbroideryEncrypted:
                    return "Embriodery Encrypted";
                case VaultRecognizedFileTypes.Bmp:
                    return "Images";
                case VaultRecognizedFileTypes.Images:
                    return "Images";
                case VaultRecognizedFileTypes.Stitches:
                    return "Stiches";
                case VaultRecognizedFileTypes.ProjectCreatorFiles:
                    return "Project Creator Files";
                case VaultRecognizedFileTypes.VectorImages:
                    return "Vector Images";
                case VaultRecognizedFileTypes.CraftingProjects:
                    return "Crafting Projects";
                case VaultRecognizedFileTypes.UnsupportedFileTypes:
                    return "PDFs";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Picks the card label glyph for a category. Each encrypted variant shares the glyph of
        /// its plain counterpart, and Stitches or any unlisted value gets the collection glyph.
        /// </summary>
        public string GetDesignSymbolByType(VaultRecognizedFileTypes type)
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
                case VaultRecognizedFileTypes.UnsupportedFileTypes:
                    return FontIcons.Card_label_pdf;
                case VaultRecognizedFileTypes.Quilting:
                    return FontIcons.Card_quilt;
                default:
                    return FontIcons.Card_label_collecion;
            }
        }

        /// <summary>
        /// Turns the flat album list into a forest and returns only its roots, with children
        /// attached through ChildAlbums. An empty list is returned unchanged.
        /// </summary>
        List<AlbumWithTags> BuildTreeAndReturnRootNodes(List<AlbumWithTags> flatItems)
        {
            if (flatItems.Count > 0)
            {
                // Sorts by AlbumType enum order, then puts WithoutAlbums ahead of its ties
                // (sorting a bool descending places true first), then by name. Children are
                // attached in this order, so each ChildAlbums list comes out sorted.
                flatItems = flatItems.OrderBy(p => p.AlbumType).ThenByDescending(p => p.AlbumType == AlbumTypes.WithoutAlbums).ThenBy(p => p.Name).ToList();
                List<AlbumWithTags> roots = new List<AlbumWithTags>();

                foreach (var item in flatItems)
                {
                    // Keeps an item only if it has no parent or its parent Id exists in the full
                    // list, so an item pointing at an unknown parent is dropped. Because the check
                    // looks at the full list, an item whose parent was itself dropped stays here
                    // but is never attached below, so it cannot be reached from the returned
                    // roots.
                    if (string.IsNullOrEmpty(item.ParentViewId) || flatItems.Any(p => p.Id == item.ParentViewId))
                    {
                        roots.Add(item);
                    }
                }

                // A lookup tolerates duplicate Ids where a dictionary would throw. With
                // duplicates, FirstOrDefault attaches children to the first match in sorted order.
                var byId = roots.ToLookup(i => i.Id);

                // Build the tree
                foreach (var item in roots)
                {
                    if (!string.IsNullOrEmpty(item.ParentViewId))
                    {
                        var parent = byId[item.ParentViewId].FirstOrDefault();
                        if (parent != null)
                        {
                            // The child stays in roots as well as in its parent's ChildAlbums. The
                            // final filter on empty ParentViewId is what keeps children out of the
                            // top level.
                            parent.ChildAlbums.Add(item);
                        }
                    }

                }

                // Return the albums with no parents (top-level in the tree)
                return roots.Where(i => string.IsNullOrEmpty(i.ParentViewId)).ToList();
            }
            return flatItems;
        }

        /// <summary>
        /// Renames the file on the server and, on success, updates the passed card in place and
        /// returns that same instance. A null API result returns (false, null) and leaves the card
        /// untouched.
        /// </summary>
        public async Task<(bool, VaultFileDetail)> UpdateFileCard(VaultFileDetail fileCard, string updatedFileName)
        {
            var result = await _vault2API.RenameFile(fileCard.Id, updatedFileName);
            if (result == null)
                return (false, null);

            DateTime currentDate = DateTime.Now;
            fileCard.Name = updatedFileName;
            // The extension is re-added from Type, so renaming to "Rose" with Type "svg" gives
            // FileName "Rose.svg" while Name stays "Rose".
            fileCard.FileName = fileCard.Type == null ? updatedFileName : updatedFileName + "." + fileCard.Type;
            // LastModified uses the device's local clock, not a server timestamp.
            fileCard.LastModified = currentDate;

            return (true, fileCard);
        }

        public async Task<bool> DeleteFileCard(string fileCardId)
        {
            return await _vault2API.DeleteFile(fileCardId);
        }

        /// <summary>
        /// Downloads a file into the app cache and reports two flags: FetchSuccess when the API
        /// returned bytes, and CachedSuccess when those bytes were written to FilePath. FilePath
        /// and FileName are returned even when both flags are false.
        /// </summary>
        public async Task<(bool FetchSuccess, bool CachedSuccess, string FilePath, string FileName)> DownloadAndCacheFileCard(VaultFileDetail fileCard)
        {
            bool fetchSuccess = false;
            bool cachedSuccess = false;
            // Every top-level file in the cache directory is deleted before each download, so
            // earlier downloads do not pile up.
            PerformCacheCleanup();

            // The card's file name is cleaned before it is used as a path segment; an empty result
            // falls back to "Untitled".
            string fileName = StringHelper.RemoveInvalidFileNameChars(fileCard.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Untitled";
            }

            // Considering that App has access to temp directory always
            string cacheDir = FileSystem.CacheDirectory;
            // Combine cached directory location and file name
            string filePath = Path.Combine(cacheDir, fileName);

            // Check if file with same name already exists in cache, then return that object
            if (File.Exists(filePath))
            {
                // Returns both flags false along with the existing path. A caller has to check the
                // file at FilePath to tell this case from a failed fetch.
                return (fetchSuccess, cachedSuccess, filePath, fileName);
            }

            // A null result means the fetch failed; the returned path then points at a file that
            // was not written.
            var result = await _vault2API.GetFileFromVault(fileCard.Id);

            if (result == null)
            {
                return (fetchSuccess, cachedSuccess, filePath, fileName); ;
            }

            fetchSuccess = true;

            // Write failures are swallowed inside CheckDirectoryAndSaveFile, so a true fetch flag
            // paired with a false cache flag is how they show up.
            if (CheckDirectoryAndSaveFile(filePath, result))
            {
                cachedSuccess = true;
            }

            return (fetchSuccess, cachedSuccess, filePath, fileName);

        }

        /// <summary>
        /// Deletes only files directly in the cache directory and leaves subdirectories alone. A
        /// delete that throws is not caught here, so the exception propagates out of
        /// DownloadAndCacheFileCard.
        /// </summary>
        void PerformCacheCleanup()
        {
            var directory = FileSystem.CacheDirectory;

            var filePaths = Directory.GetFiles(directory);

            foreach (var filePath in filePaths)
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }

        /// <summary>
        /// Creates the parent directory if it is missing and writes the bytes, replacing any
        /// existing file. Any exception yields false instead of propagating.
        /// </summary>
        bool CheckDirectoryAndSaveFile(string path, byte[] fileData)
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(path);

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                File.WriteAllBytes(path, fileData);

                return true;
            }
            catch (Exception)
            { }

            return false;
        }

    }
}
