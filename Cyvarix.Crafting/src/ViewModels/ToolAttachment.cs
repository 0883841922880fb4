/*
 * Cutter tool attachments with explicit values, from None at zero to Heavy_Duty at seven.
 */
namespace Cyvarix.Crafting.ViewModels
{
    public enum ToolAttachment
    {
        None = 0,
        Deboss = 1,
        Engrave = 2,
        Pen = 3,
        Blade_45 = 4,
        Blade_60 = 5,
        Rotary = 6,
        Heavy_Duty = 7
    }
}
