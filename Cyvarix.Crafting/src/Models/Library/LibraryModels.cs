using System.Collections.Generic;
using Cyvarix.Crafting.Models.Library;

namespace Cyvarix.Crafting.Models.Library
{
    // Library server JSON (LibraryAPI deserialises these with Newtonsoft; names as the server sends them).

    public class Category
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<Category> categories { get; set; } = new();
    }

    public class CategoriesResult
    {
        public List<Category> categories { get; set; } = new();
    }

    public class Design
    {
        public string sku { get; set; }
        public string name { get; set; }
        public string designtype { get; set; }
        public string designFileUrl { get; set; }
        public string designPageUrl { get; set; }
        public string image { get; set; }
        public string thumbnail { get; set; }
        public string price { get; set; }
        public bool allowedCountry { get; set; }
        public bool isAvailableAsSinglePurchase { get; set; }
        public bool isIncludedInSubscription { get; set; }
        public bool isFavorite { get; set; }
        public bool isPurchased { get; set; }
        public double? heightInMm { get; set; }
        public double? widthInMm { get; set; }
        public int colorBlockCount { get; set; }
        public int stitchCount { get; set; }
        public List<string> techniques { get; set; }
    }

    public class LibrarySearchResult
    {
        public List<Design> designs { get; set; } = new();
        public int limit { get; set; }
        public int offset { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// The search answer as the v2 endpoint sends it; LibraryAPI copies it into a LibrarySearchResult.
    /// </summary>
    public class LibrarySearchResultV2 : LibrarySearchResult
    {
    }

    public class LibrarySearchRequest
    {
        public LibrarySortBy SortKey { get; set; } = LibrarySortBy.PublishedDate;
        public LibrarySortDirection SortDirection { get; set; } = LibrarySortDirection.Descending;
        public string SearchQuery { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; }
        public List<int> Categories { get; set; } = new();
        public List<string> Techniques { get; set; } = new();
        public int MaxColorBlockCount { get; set; }
        public int MaxStichCount { get; set; }
        public double MinimumWidth { get; set; }
        public double MaximumWidth { get; set; }
        public double MinimumHeight { get; set; }
        public double MaximumHeight { get; set; }
        public bool ShowFavouritesOnly { get; set; }
        public bool ShowPurchasedOnly { get; set; }
    }

    public class FontsSearchRequest
    {
        public LibrarySortBy SortKey { get; set; } = LibrarySortBy.Name;
        public LibrarySortDirection SortDirection { get; set; } = LibrarySortDirection.Ascending;
        public string SearchQuery { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; }
        public bool ShowPurchasedOnly { get; set; }
    }

    /// <summary>
    /// A font as a search lists it.
    /// </summary>
    public class Fonts
    {
        public string sku { get; set; }
        public string name { get; set; }
        public bool isPurchased { get; set; }
    }

    public class FontsSearchResult
    {
        public List<Fonts> fonts { get; set; } = new();
        public int limit { get; set; }
        public int offset { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// The fonts of the user (GetAllFonts), also cached as JSON by CraftingFontProvider.
    /// </summary>
    public class FontsResult
    {
        public FontsResult() { }

        public FontsResult(List<Fonts> fonts) => Fonts = fonts;

        public List<Fonts> Fonts { get; set; } = new();
    }
}

namespace Cyvarix.Crafting
{
    /// <summary>
    /// A library font as its information call answers it (LibraryAPI.GetFontInformation). It stands in the
    /// module's root namespace so that it is found before Microsoft.Maui.Font and
    /// Microsoft.Maui.Graphics.Font, which the global usings bring.
    /// </summary>
    public class Font : Fonts
    {
    }
}

namespace Cyvarix.Crafting.Models.Library
{
    /// <summary>
    /// A library category as the left panel lists it; the first node ("All Designs") is the default.
    /// </summary>
    public class CategoryNodeModel : Category
    {
        public string ItemClassId { get; set; }
        public bool IsExpanded { get; set; }
        public string ItemTypeIcon { get; set; }
        public bool IsDefaultItem { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// A library design shown as a file card, with the shop data of the design it came from.
    /// </summary>
    public class LibraryFileModel : Cyvarix.Crafting.ViewModels.VaultLibrary.FileCardViewModel
    {
        public string DesignFileUrl { get; set; }
        public string DesignPageUrl { get; set; }
        public string Sku { get; set; }
        public string Price { get; set; }
        public bool IsAllowedCountry { get; set; }
        public string DesignType { get; set; }
        public bool IsAvailableAsSinglePurchase { get; set; }
        public bool IsIncludedInSubscription { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsPurchased { get; set; }
        public int ColorBlockCount { get; set; }
        public int StitchCount { get; set; }
        public string ThumbnailUrl { get; set; }
        public string SourceFileURI { get; set; }
    }
}
