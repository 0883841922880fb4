/*
 * Lets one view model subscribe through an IQuasaBexMessageReceiver to four kinds of messages: ccm
 * and eccm designs, library font purchases, capture image requests and base64 capture images. Each
 * Hook method registers a local handler with the receiver, keeps the returned token and stores the
 * caller's callback; the matching Unhook method passes the token back and clears both. The local
 * handlers check that the message's view model is a ViewModelType, parse the key/value parameters
 * with the static Parse methods, and invoke the stored callback. QuasaBexMessageReceiver must be
 * set before any Hook call.
 */
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

// The point is to be re-used in all view models.
// Generic, compile time checked.
internal class QuasaBexMessageHandler<ViewModelType> where ViewModelType : class
{
    /// <summary>
    /// Tokens returned by HookObserver, one per message kind. A non-null token marks that kind as
    /// hooked and is the only thing its Unhook method checks.
    /// </summary>
    private object _quasaBexMessagesTokenDesigns = null;
    private object _quasaBexMessagesTokenFonts = null;
    private object _quasaBexMessagesImageCapture = null;
    private object _quasaBexMessagesTokenBase64Designs = null;

    /// <summary>
    /// Navigation parameter key. A string[] stored under it lists the view names whose Hook calls
    /// do nothing.
    /// </summary>
    internal string DontHookForQuasaBexMessages => "DontHookForQuasaBexMessages";

    /// <summary>
    /// One callback is stored per kind. The local handlers read these properties when a message
    /// arrives, not the handlerIn arguments.
    /// </summary>
    private Func<(ViewModelType viewModelType, byte[] bytes, QuasaBexDataType dataType, string filename), Task> HandleQuasaBexDesign { get; set; } = null;

    private Func<(ViewModelType viewModelType, int font_count), Task> HandleQuasaBexLibFont { get; set; } = null;          // Handle library font messages

    private Func<(ViewModelType viewModelType, string requesterId), Task> HandleQuasaBexCaptureMat { get; set; } = null;   // Handle capture machine mat image messages

    private Func<(ViewModelType viewModelType, byte[] bytes), Task> HandleQuasaBexBase64Design { get; set; } = null;

    internal IQuasaBexMessageReceiver QuasaBexMessageReceiver { private get; set; }

    /// <summary>
    /// Listens for ccm and eccm design messages for one view. Call UnhookQuasaBexDesignsMessages
    /// with the same name to detach; hooking again overwrites the stored token without unhooking
    /// the old observer.
    /// </summary>
    public void HookQuasaBexDesignsMessages(ViewModelType vm, string viewName, Dictionary<string, object> navigationParameters, Func<(ViewModelType viewModelType, byte[] bytes, QuasaBexDataType dataType, string filename), Task> handlerIn)
    {
        // When viewName is in the suppression list, the method returns before touching the token
        // or callback, so any previous registration stays as it was.
        if (navigationParameters.TryGetValue<string[]>(DontHookForQuasaBexMessages, out var dontHook) &&
            dontHook.Contains(viewName))
            return;
        // ccm and eccm are registered under one token, so a single Unhook call detaches both.
        _quasaBexMessagesTokenDesigns = QuasaBexMessageReceiver.HookObserver(vm, new[] { QuasaBexDataType.ccm, QuasaBexDataType.eccm }, viewName + QuasaBexConstants.FILE, handler);
        HandleQuasaBexDesign = handlerIn;
        return;

        async Task handler((object viewModel, string message_id, (string key, string value)[] parameters) tuple)
        {
            // Captured-image messages are left to the base64 hook. ParseAsEccmOrCcm with ccm also
            // accepts the capture base64 key, so without this check a captured image would be
            // handed on as a ccm design.
            if (tuple.message_id == QuasaBexConstants.RECEIVE_CAPTURED_IMAGE)
                return;

            if (tuple.viewModel is ViewModelType viewModelType)
            {
                // eccm is tried first, and the same message is parsed again for ccm only when no
                // eccm payload is found. For example, a message carrying both KEY_ECCM and KEY_CCM
                // is delivered once, as eccm.
                if (ParseAsEccmOrCcm(tuple.message_id, QuasaBexDataType.eccm, tuple.parameters, out var filename, out var bytes))
                    await HandleQuasaBexDesign?.Invoke((viewModelType, bytes, QuasaBexDataType.eccm, filename));
                else if (ParseAsEccmOrCcm(tuple.message_id, QuasaBexDataType.ccm, tuple.parameters, out filename, out bytes))
                    await HandleQuasaBexDesign?.Invoke((viewModelType, bytes, QuasaBexDataType.ccm, filename));
            }
        }
    }

    /// <summary>
    /// Does nothing when no design hook is stored, including after a suppressed Hook call.
    /// </summary>
    public void UnhookQuasaBexDesignsMessages(string name)
    {
        var receiver = QuasaBexMessageReceiver;
        if (_quasaBexMessagesTokenDesigns != null)
        {
            receiver.UnhookObserver(_quasaBexMessagesTokenDesigns, name);
            _quasaBexMessagesTokenDesigns = null;
            HandleQuasaBexDesign = null;
        }
    }

    public void HookQuasaBexLibFontMessages(ViewModelType vm, string viewName, Dictionary<string, object> navigationParameters, Func<(ViewModelType viewModelType, int font_count), Task> handlerIn)
    {
        if (navigationParameters.TryGetValue<string[]>(DontHookForQuasaBexMessages, out var dontHook) &&
            dontHook.Contains(viewName))
            return;
        _quasaBexMessagesTokenFonts = QuasaBexMessageReceiver.HookObserver(vm, new[] { QuasaBexDataType.library_font_purchased }, viewName + QuasaBexConstants.FONTS, handler);
        HandleQuasaBexLibFont = handlerIn;
        return;

        async Task handler((object viewModel, string message_id, (string key, string value)[] parameters) tuple)
        {
            if (tuple.viewModel is ViewModelType viewModelType)
            {
                // A purchase carries no count, so the callback always gets 0.
                if (HandleQuasaBexLibFont != null && ParseAsLibraryFontPurchase(tuple.message_id, tuple.parameters))
                    await HandleQuasaBexLibFont?.Invoke((viewModelType, 0));
            }
        }
    }

    public void UnhookQuasaBexLibFontMessages(string name)
    {
        var receiver = QuasaBexMessageReceiver;
        if (_quasaBexMessagesTokenFonts != null)
        {
            receiver.UnhookObserver(_quasaBexMessagesTokenFonts, name);
            _quasaBexMessagesTokenFonts = null;
            HandleQuasaBexLibFont = null;
        }
    }

    public void HookQuasaBexImageCaptureMessages(ViewModelType vm, string viewName, Dictionary<string, object> navigationParameters, Func<(ViewModelType viewModelType, string requesterId), Task> handlerIn)
    {
        if (navigationParameters.TryGetValue<string[]>(DontHookForQuasaBexMessages, out var dontHook) &&
            dontHook.Contains(viewName))
            return;
        _quasaBexMessagesImageCapture = QuasaBexMessageReceiver.HookObserver(vm, new[] { QuasaBexDataType.crafting_design_placement_image_capture_request }, viewName + QuasaBexConstants.CAPTUREMAT, handler);
        HandleQuasaBexCaptureMat = handlerIn;
        return;

        async Task handler((object viewModel, string message_id, (string key, string value)[] parameters) tuple)
        {
            if (tuple.viewModel is ViewModelType viewModelType)
            {
                // Messages without a KEY_CAPTURE parameter are dropped without calling the
                // callback.
                if (ParseAsCaptureMatRequest(tuple.message_id, tuple.parameters, out var requesterId))
                    await HandleQuasaBexCaptureMat?.Invoke((viewModelType, requesterId));
            }
        }
    }

    public void UnhookQuasaBexImageCaptureMessages(string name)
    {
        var receiver = QuasaBexMessageReceiver;
        if (_quasaBexMessagesImageCapture != null)
        {
            receiver.UnhookObserver(_quasaBexMessagesImageCapture, name);
            _quasaBexMessagesImageCapture = null;
            HandleQuasaBexCaptureMat = null;
        }
    }

    public void HookQuasaBexBase64DesignsMessages(ViewModelType vm, string viewName, Dictionary<string, object> navigationParameters, Func<(ViewModelType viewModelType, byte[] bytes), Task> handlerIn)
    {
        if (navigationParameters.TryGetValue<string[]>(DontHookForQuasaBexMessages, out var dontHook) &&
            dontHook.Contains(viewName))
            return;
        _quasaBexMessagesTokenBase64Designs = QuasaBexMessageReceiver.HookObserver(vm, new[] { QuasaBexDataType.base64 }, viewName + QuasaBexConstants.KEY_BASE64, handler);
        HandleQuasaBexBase64Design = handlerIn;
        return;

        async Task handler((object viewModel, string message_id, (string key, string value)[] parameters) tuple)
        {
            // Not receiving an image, Don't parse, ignore.
            if (tuple.message_id != QuasaBexConstants.RECEIVE_CAPTURED_IMAGE)
                return;

            // receiving an image.
            if (tuple.viewModel is ViewModelType viewModelType)
            {
                // Parsing as ccm picks up the KEY_CAPTURE_BASE64 value, or a KEY_CCM value if
                // present; the filename is discarded.
                if (ParseAsEccmOrCcm(tuple.message_id, QuasaBexDataType.ccm, tuple.parameters, out _, out var bytes))
                    await HandleQuasaBexBase64Design?.Invoke((viewModelType, bytes));
            }
        }
    }

    public void UnhookQuasaBexBase64DesignsMessages(string name)
    {
        var receiver = QuasaBexMessageReceiver;
        if (_quasaBexMessagesTokenBase64Designs != null)
        {
            receiver.UnhookObserver(_quasaBexMessagesTokenBase64Designs, name);
            _quasaBexMessagesTokenBase64Designs = null;
            HandleQuasaBexBase64Design = null;
        }
    }

    /// <summary>
    /// Accepts only embedded-design and captured-image messages. With dt set to ccm, the payload
    /// comes from KEY_CCM or KEY_CAPTURE_BASE64; with eccm, it comes from KEY_ECCM. The filename is
    /// optional and may stay null. Keys are scanned in order, and a later matching key overwrites
    /// an earlier one. Returns true only when a payload was decoded.
    /// </summary>
    private static bool ParseAsEccmOrCcm(string message_id, QuasaBexDataType dt, (string key, string value)[] parameters, out string filename, out byte[] data)
    {
        data = null;
        filename = null;

        if (message_id == QuasaBexConstants.LOAD_EMBEDDED_DESIGN || message_id == QuasaBexConstants.RECEIVE_CAPTURED_IMAGE)
        {
            if (parameters != null)
            {
                foreach (var kvp in parameters)
                {
                    var key = kvp.key;
                    var parameter = kvp.value;
                    // Ccm
                    if (dt == QuasaBexDataType.ccm && key == QuasaBexConstants.KEY_CCM)
                    {
                        // Convert.FromBase64String throws FormatException on malformed text, and
                        // nothing here catches it. An empty value decodes to an empty array, which
                        // still counts as a payload.
                        data = Convert.FromBase64String(parameter);
                    }
                    // Eccm
                    if (dt == QuasaBexDataType.eccm && key == QuasaBexConstants.KEY_ECCM)
                    {
                        data = Convert.FromBase64String(parameter);
                    }

                    if (key == QuasaBexConstants.CRAFTING_FILENAME)
                    {
                        filename = parameter;
                    }

                    if (key == QuasaBexConstants.KEY_CAPTURE_BASE64 && dt == QuasaBexDataType.ccm)
                    {
                        data = Convert.FromBase64String(parameter);
                    }
                }
            }
        }
        if (data == null)
            return false;
        return true;
    }

    /// <summary>
    /// Decides on message_id alone; the parameters are not read.
    /// </summary>
    private static bool ParseAsLibraryFontPurchase(string message_id, (string key, string value)[] parameters)
    {
        if (message_id == QuasaBexConstants.LIBRARY_FONT_PURCHASED)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only for an image capture request that has a KEY_CAPTURE parameter. With several such
    /// parameters, the last value is returned. An empty value still counts, since only null fails.
    /// </summary>
    private static bool ParseAsCaptureMatRequest(string message_id, (string key, string value)[] parameters, out string requesterId)
    {
        requesterId = null;
        if (message_id == QuasaBexConstants.REQUEST_IMAGE_CAPTURE && parameters != null)
        {
            foreach (var kvp in parameters)
            {
                var key = kvp.key;
                var parameter = kvp.value;
                
                if (key == QuasaBexConstants.KEY_CAPTURE)
                {
                    requesterId = parameter;
                }
            }
        }
        if (requesterId == null)
            return false;
        return true;
    }
}
