/*
 * Lists the tool attachments, with None as the zero default.
 */
namespace EmbroideryApp.ViewModels
{
    public enum ToolAttachment
    {
        None,
        Deboss,
        Engrave,
        Pen,
        Blade_45,
        Blade_60,
        Rotary,
        Heavy_Duty,
    }
}
