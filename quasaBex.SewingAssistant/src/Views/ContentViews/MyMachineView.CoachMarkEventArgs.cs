/*
 * Adds an empty partial part of MyMachineView and a read-only class holding a coach mark's X and Y
 * positions plus a RelativeToBottom flag.
 */
using System.Runtime.CompilerServices;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class MyMachineView : ContentView
{
}

// Data models
public class MyMachineCoachMarkIndexChangedEventArgs
{
    public double PositionX { get; }
    public double PositionY { get; }
    public bool RelativeToBottom { get; }

    /// <summary>
    /// Being internal, only code in this assembly can create instances; the values are set once
    /// here and never change.
    /// </summary>
    internal MyMachineCoachMarkIndexChangedEventArgs(double posX, double posY, bool relativeToBottom)
    {
        PositionX = posX;
        PositionY = posY;
        RelativeToBottom = relativeToBottom;
    }
}
