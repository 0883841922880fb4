
/*
 * Holds the settings for sending one crafting path to a machine tool: the path types, the pen
 * details, the attached tool, and its force and speed values with their limits. Two methods turn
 * the tool attachment into derived values: an integer code and a blade offset in millimetres.
 */
namespace Cyvarix.Crafting.ViewModels;

public class CraftingPathSendData
{
    public CraftingDocumentNS.CraftingPathType[] PathTypes;
    /// <summary>
    /// This property can only be written. Setting it replaces PathTypes with a one-element array,
    /// so the single type is read back through PathTypes[0].
    /// </summary>
    public CraftingDocumentNS.CraftingPathType PathType { set => PathTypes = new[] { value }; }
    public string PenType;
    public string PenName;
    public CraftingDocumentNS.CraftingDocumentRGB? PenColor;
    public ToolAttachment Tool;
    public int Force;
    public int Speed;
    public int MinForce;
    public int MinSpeed;
    public int MaxForce;
    public int MaxSpeed;

    //Defines the icon to be used for this tool
    public string ToolIcon;

    public string AllowCut;
    public string AllowEngrave;
    public string AllowDeboss;

    /// <summary>
    /// None, Pen, both blades and any unlisted attachment all return 0. Only Deboss, Engrave,
    /// Rotary and Heavy_Duty get nonzero codes.
    /// </summary>
    public int GetToolType()
    {
        switch (Tool)
        {
            case ToolAttachment.None:
                return 0;
            case ToolAttachment.Pen:
                return 0;
            case ToolAttachment.Blade_45:
                return 0;
            case ToolAttachment.Blade_60:
                return 0;
            case ToolAttachment.Deboss:
                return 40;
            case ToolAttachment.Engrave:
                return 30;
            case ToolAttachment.Rotary:
                return 1;
            case ToolAttachment.Heavy_Duty:
                return 49;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Only the two blade attachments have an offset: Blade_60 gives 0.35 and Blade_45 gives 0.25.
    /// Every other tool gives 0.
    /// </summary>
    public float GetToolOffsetInMm()
    {
        if (Tool == ToolAttachment.Blade_60)
        {
            return 0.35f;
        }

        if (Tool == ToolAttachment.Blade_45)
        {
            return 0.25f;
        }

        return 0;
    }
}
