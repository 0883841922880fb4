namespace quasaBex.SewingAssistant.Views.DataTemplates;

/// <summary>
/// Picks the lesson carousel template of LearnCarousalTemplates for the running platform.
/// </summary>
public class VideoLearnCarouselDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// One dictionary is shared by all selectors; it is created on the first selection.
    /// </summary>
    private static readonly Lazy<LearnCarousalTemplates> _templates = new(() => new LearnCarousalTemplates());

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // Any platform other than iOS and Android gets the Windows template.
        var key = DeviceInfo.Platform == DevicePlatform.iOS ? "learnCarousalTemplateiOS"
            : DeviceInfo.Platform == DevicePlatform.Android ? "learnCarousalTemplateAndroid"
            : "learnCarousalTemplateWindow";
        return (DataTemplate)_templates.Value[key];
    }
}
