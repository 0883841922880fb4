/*
 * Names the ways a design is sent to the cutter, with and without a mat, and the pages of that
 * flow.
 */
using System.Net.NetworkInformation;
using EmbroideryApp.Models;
using EmbroideryApp.Extensions;

namespace EmbroideryApp.ViewModels;

public enum SendToCutterType
{
    normal,
    reversed,
    print,
    no_mat_normal,
    no_mat_reversed,
    no_mat_print
}

public enum SendToCutterPage
{
    None,
    LoadMat,
    InsertTools,
    SendToMachine,
    ProcessingCut,
}
