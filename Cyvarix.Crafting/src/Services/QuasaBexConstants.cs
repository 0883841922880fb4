namespace Cyvarix.Crafting;

/// <summary>
/// Hub message ids and parameter keys of the crafting messages, and the suffixes that name a view's
/// observers of them.
/// </summary>
public static class QuasaBexConstants
{
    // Message ids.
    public const string LOAD_EMBEDDED_DESIGN = "load-embedded-design";
    public const string LIBRARY_FONT_PURCHASED = "library-font-purchased";
    public const string REQUEST_IMAGE_CAPTURE = "crafting-design-placement-image-capture-request";
    public const string RECEIVE_CAPTURED_IMAGE = "crafting-design-placement-captured-image";

    // Parameter keys.
    public const string KEY_CCM = "ccm-data-in-base64";
    public const string KEY_ECCM = "eccm-data-in-base64";
    public const string KEY_CAPTURE = "capture-requester-id";
    public const string KEY_CAPTURE_BASE64 = "capture-image-in-base64";
    public const string CRAFTING_FILENAME = "filename";

    // Observer name suffixes.
    public const string FILE = "_file";
    public const string FONTS = "_fonts";
    public const string CAPTUREMAT = "_capturemat";
    public const string KEY_BASE64 = "_base64";
}
