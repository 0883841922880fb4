namespace Cyvarix.Crafting.Views.Controls.Crafting;

/// <summary>
/// Which orientations a canvas size's content reaches past: none, landscape, portrait or both.
/// </summary>
public enum ContentExtentStatus { Neither, Landscape, Portrait, Both }
