/*
 * Pages of sending a job to the cutter, with None as the default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum SendToCutterPage{

    None,
    LoadMat,
    InsertTools,
    SendToMachine,
    ProcessingCut,
}
