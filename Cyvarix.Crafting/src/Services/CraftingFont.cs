/*
 * Groups a font's descriptive strings with optional delegates that build SkiaSharp fonts and
 * typefaces, pick a typeface for a given style, and make a MAUI preview image when called. Every
 * member is nullable and starts unset.
 */
using CraftingDocumentNS;
using SkiaSharp;
using System;

namespace Cyvarix.Crafting.Services
{
    public class CraftingFont
    {
        public string? Feature { get; set; }
        public string? Name { get; set; }
        public string? font_family_key { get; set; }
        public string? FontSample { get; set; }
        public Func<SKFont>? FontMaker { get; set; }
        public Func<SKTypeface>? TypefaceMaker { get; set; }
        public Func<ICraftingFontStyleInfo, SKTypeface>? TypefaceForStyle { get; set; }
        public Func<Microsoft.Maui.Controls.ImageSource>? ImageMaker { get; set; }
        public CraftingDocumentNS.ICraftingFontStyleInfo[]? FontStyles2 { get; set; }
    }
}
