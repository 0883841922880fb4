using FFImageLoading.Maui;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// An SVG image that can be told to measure and draw itself again once an emoji beside it has loaded.
/// </summary>
public class SvgImageNew : SvgCachedImage
{
    public void InvalidateViewAfterEmojiLoaded() => InvalidateMeasure();
}
