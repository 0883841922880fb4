using CraftingDocumentNS;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting
{
    internal class CraftingLetteringHelper : ICraftingLetteringHelper
    {
        private readonly ICraftingFontProvider _fontProvider;

        public CraftingLetteringHelper(ICraftingFontProvider fontProvider)
        {
            _fontProvider = fontProvider;
        }

        public SkiaSharp.SKTypeface TypefaceFromFamilyName(string fontFamilyKey, string fontStyleKey)
        {
            try
            {
                // Index 0 always passes the filter, so Last gives the last font with a matching
                // family key, or else the first font. An empty list throws and ends in null.
                var fontInfo = _fontProvider.GetFonts()
                    .Select((item, count) => (item, count))
                    .Where(ic => ic.count == 0 || ic.item.font_family_key == fontFamilyKey)
                    .ToArray()
                    .Last();

                ICraftingFontStyleInfo fontStyleInfo = null;
                {
                    ICraftingFontStyleInfo[] fontStyles = fontInfo.item.FontStyles2;
                    if (fontStyles.Count() > 0)
                    {
                        fontStyleInfo = (from x in fontStyles
                            where x.ActiveFontStyle?.Equals(fontStyleKey) ?? false
                            select x).FirstOrDefault();
                    }
                }

                if (fontStyleInfo == null)
                {
                    // If no style matches the key, the first style is used, or null when there are
                    // none.
                    fontStyleInfo = fontInfo.item.FontStyles2.FirstOrDefault<ICraftingFontStyleInfo>();
                }

                // The maker is the fallback when the chosen style gives no typeface.
                return fontInfo.item.TypefaceForStyle(fontStyleInfo) ?? fontInfo.item.TypefaceMaker();
            }
            catch (Exception)
            {
            }

            // Any exception above also ends here with null.
            return null;
        }
    }
}
