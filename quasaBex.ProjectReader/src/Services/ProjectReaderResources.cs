/*
 * Defines the machine code constants and the embedded resource names of two JSON files per
 * machine, one "names-bodies" and one "tree". Two methods return these as code-to-resource pairs.
 * Each name follows the manifest resource form: assembly name, then the dotted folder path, then
 * the file name.
 */
using System.Collections.Generic;

namespace quasaBex.ProjectReader.Services;

/// <summary>
/// Provides category resources for different machine types.
/// </summary>
public static class ProjectReaderResources
{
    /// <summary>
    /// Code for FHV28802 machine.
    /// </summary>
    internal const string FHV28802 = "FHV28802";

    /// <summary>
    /// Code for FHV606 machine.
    /// </summary>
    internal const string FHV606 = "FHV606";

    /// <summary>
    /// Code for FPF600 machine.
    /// </summary>
    internal const string FPF600 = "FPF600";

    /// <summary>
    /// Code for FHV493 machine.
    /// </summary>
    internal const string FHV493 = "FHV493";

    /// <summary>
    /// Code for FPF15902 machine.
    /// </summary>
    internal const string FPF15902 = "FPF15902";

    /// <summary>
    /// Code for FHV291 machine.
    /// </summary>
    internal const string FHV291 = "FHV291";

    /// <summary>
    /// Code for FPF202 machine.
    /// </summary>
    internal const string FPF202 = "FPF202";

    /// <summary>
    /// Code for AHV16202 machine.
    /// </summary>
    internal const string AHV16202 = "AHV16202";

    /// <summary>
    /// Shared by the "names-bodies" and "tree" names of this machine, so both stay in step.
    /// </summary>
    private const string AHV16202_fn = "AHV16202-DesignerSapphire85";

    /// <summary>
    /// Code for FHV20902 machine.
    /// </summary>
    internal const string FHV20902 = "FHV20902";

    private const string FHV20902_fn = "FHV20902-DesignerRuby90";

    /// <summary>
    /// Must match the assembly's root namespace, or the built names will not find the embedded
    /// resources.
    /// </summary>
    private const string AsmName = "quasaBex.ProjectReader";

    /// <summary>
    /// The dotted form of the resource folder path, ending in the common file-name prefix.
    /// </summary>
    private const string res_root = "Resources.Raw.category_info.categories";

    /// <summary>
    /// Expands to
    /// `"quasaBex.ProjectReader.Resources.Raw.category_info.categories-names-bodies-FHV28802-de3.json"`.
    /// </summary>
    private const string FHV28802_cnb = $"{AsmName}.{res_root}-names-bodies-FHV28802-de3.json";

    private const string FHV606_cnb = $"{AsmName}.{res_root}-names-bodies-FHV606-EQ97.json";

    private const string FPF600_cnb = $"{AsmName}.{res_root}-names-bodies-FPF600-cp950.json";

    private const string FHV493_cnb = $"{AsmName}.{res_root}-names-bodies-FHV493-Epic2.json";

    /// <summary>
    /// The machine code and the suffix are joined with an underscore here, unlike the hyphen in the
    /// other names, so this string must stay as written to match its resource.
    /// </summary>
    private const string FPF15902_cnb = $"{AsmName}.{res_root}-names-bodies-FPF15902_Icon2.json";

    private const string FHV291_cnb = $"{AsmName}.{res_root}-names-bodies-FHV291-Epic.json";

    private const string FPF202_cnb = $"{AsmName}.{res_root}-names-bodies-FPF202-Icon.json";

    private const string AHV16202_cnb = $"{AsmName}.{res_root}-names-bodies-{AHV16202_fn}.json";

    private const string FHV20902_cnb = $"{AsmName}.{res_root}-names-bodies-{FHV20902_fn}.json";

    /// <summary>
    /// The "tree" names repeat the "names-bodies" suffixes with "tree" in the middle.
    /// </summary>
    private const string FHV28802_tree = $"{AsmName}.{res_root}-tree-FHV28802-de3.json";

    private const string FHV606_tree = $"{AsmName}.{res_root}-tree-FHV606-EQ97.json";

    private const string FPF600_tree = $"{AsmName}.{res_root}-tree-FPF600-cp950.json";

    private const string FHV493_tree = $"{AsmName}.{res_root}-tree-FHV493-Epic2.json";

    private const string FPF15902_tree = $"{AsmName}.{res_root}-tree-FPF15902_Icon2.json";

    private const string FHV291_tree = $"{AsmName}.{res_root}-tree-FHV291-Epic.json";

    private const string FPF202_tree = $"{AsmName}.{res_root}-tree-FPF202-Icon.json";

    private const string AHV16202_tree = $"{AsmName}.{res_root}-tree-{AHV16202_fn}.json";

    private const string FHV20902_tree = $"{AsmName}.{res_root}-tree-{FHV20902_fn}.json";

    /// <summary>
    /// Builds a new collection at each call, one entry per machine code, so callers may change it
    /// without affecting later calls.
    /// </summary>
    internal static ICollection<(string code, string resource)> GetMachineCodeCNBPairs()
        => 
        [
            (FHV28802, FHV28802_cnb),
            (FHV606, FHV606_cnb),
            (FPF600, FPF600_cnb),
            (FHV493, FHV493_cnb),
            (FPF15902, FPF15902_cnb),
            (FPF202, FPF202_cnb),
            (FHV291, FHV291_cnb),
            (AHV16202, AHV16202_cnb),
            (FHV20902, FHV20902_cnb),
        ];

    /// <summary>
    /// Same order and codes as `GetMachineCodeCNBPairs`, but paired with the "tree" resources.
    /// </summary>
    internal static ICollection<(string code, string resource)> GetMachineCodeCTPairs()
        => 
        [
            (FHV28802, FHV28802_tree),
            (FHV606, FHV606_tree),
            (FPF600, FPF600_tree),
            (FHV493, FHV493_tree),
            (FPF15902, FPF15902_tree),
            (FPF202, FPF202_tree),
            (FHV291, FHV291_tree),
            (AHV16202, AHV16202_tree),
            (FHV20902, FHV20902_tree),
        ];
}
