/*
 * A plain data holder with public fields and no behaviour. It groups the mat and material choices,
 * the machine identity and size, and the force and speed values for cutting, debossing and
 * engraving, together with the machine's limits. Nothing here checks that a force or speed lies
 * between its minimum and maximum. Whoever fills or reads these fields has to keep them
 * consistent.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.ViewModels;

//Based on UI values from the Send To Cutter page
public class SendToCutterSettings
{
    public Microsoft.Maui.Graphics.Color MaterialColor;

    public string MachineName;
    /// <summary>
    /// Nullable, so an unknown machine size is null rather than a default size.
    /// </summary>
    public CraftingMachineSize? MachineSize;

    public string MatName;

    public string MaterialName;

    public string MaterialSize;
    /// <summary>
    /// The millimetre width and height are kept separately from the MaterialSize text, and nothing
    /// in this class keeps the two in step.
    /// </summary>
    public float MaterialSizeWidthInMm;
    public float MaterialSizeHeightInMm;

    public float MatSizeWidthInMm;
    public float MatSizeHeightInMm;

    public bool ArrangeCutPieces;

    public SendToCutterType CutType;

    //Cutting parameters based on the material and machine
    public string BladeKey;
    public int CutForce;
    public int CutSpeed;
    public int DebossForce;
    public int DebossSpeed;
    public int EngraveForce;
    public int EngraveSpeed;

    //From the Machine settings
    public int DefaultSpeed;
    public int MaxSpeed;
    public int MinSpeed;
    public int MaxForce;
    public int MinForce;
    public int DebossMaximumForce;
    public int DebossMinimumForce;
    public int DebossMinimumSpeed;
    public int DebossMaximumSpeed;
    public int EngraveMaximumForce;
    public int EngraveMinimumForce;
    /// <summary>
    /// These permissions are strings, not booleans, like the Allow fields of the same names on
    /// CraftingPathSendData.
    /// </summary>
    public string AllowCut;
    public string AllowDeboss;
    public string AllowEngrave;

    //From the material
    public int CutForceMatless;
    public Microsoft.Maui.Graphics.Color MaterialIconColor;
    public bool CanPrint;
    public string MatKey;
    public string MaterialKey;
    public string FamilyKey;
}
