/*
 * Shows a toolbar frame that keeps weak references to toolbar elements so a toolbar item model can
 * be mapped back to the element bound to it. The add and remove handlers maintain that list, and
 * LookupElementByItem searches it. The constructor registers for coach-mark messages, and each
 * message recomputes an anchor point from the current layout before any event is raised.
 */
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Converters;
using EmbroideryApp.Helpers;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Models;
using Microsoft.Maui.Layouts;
using ToolbarItem = EmbroideryApp.Models.ToolbarItems;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using System.Linq;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Devices;

namespace EmbroideryApp.Views.Controls;

public partial class ToolbarView : Frame
{
    public event EventHandler<CoachMarksIndexChangedEventArgs>? ToolBarViewCoachMarkIndexChanged;
    double leftToolbarCoachmarkPosX = 0;
    double leftToolbarCoachmarkPosY = 0;
    /// <summary>
    /// Weak references keep this list from holding elements alive; entries whose target was
    /// collected stay in the list.
    /// </summary>
    List<WeakReference<Element>> _lookup = new List<WeakReference<Element>>();


    public ToolbarView()
    {
        this.InitializeComponent();
        RegisterMessengers();
    }

    public double GetScrollY() => scrollView?.ScrollY ?? 0;

    void OnToolbarItemAdded(object? sender, ElementEventArgs e)
    {
        var element = e.Element;
        if (element != null)
        {
            _lookup.Add(new WeakReference<Element>(element));
        }
    }

    void OnToolbarItemRemoved(object? sender, ElementEventArgs e)
    {
        var elem = e.Element;
        if (elem != null)
        {
            // Rebuilds the list without every entry that refers to the removed element by
            // reference, so duplicate entries are all dropped.
            _lookup = _lookup.Where(item => { if (item.TryGetTarget(out var element) && element == elem) { return false; } else { return true; } }).ToList();
        }
    }

    public Element? LookupElementByItem(ToolbarItem item)
    {
        // Pairs each live element with its BindingContext cast to ToolbarItem (null otherwise) and
        // keeps pairs equal to the item by ==; a null item matches nothing.
        var result = _lookup.Select(elem => { if (elem.TryGetTarget(out var element)) { return ((element.BindingContext as ToolbarItem), element); } else { return (null, null); } }).Where(x => { if (item is not null && x.Item1 == item) { return true; } else { return false; } });
        // When several elements match, the earliest added one wins.
        return result.Count() > 0 ? result.First().Item2 : null;
    }
    private void RegisterMessengers()
    {
        try
        {
            // The messenger throws if the same recipient registers twice for one message type, so
            // registration is checked first.
            if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
            {
                WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                {
                    TriggerCoachMarkIndexChangedEvent(message.Index);
                });

            }
        }
        catch (Exception ex)
        {
        }
    }

    private void TriggerCoachMarkIndexChangedEvent(int index)
    {
        // Positions are recomputed on each message so they follow the current layout.
        CalculateCoachmarkPositions();
        switch (index)
        {
            // Only index 1 raises the event; other indices compute positions but notify nobody.
            case 1:
                ToolBarViewCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(leftToolbarCoachmarkPosX, leftToolbarCoachmarkPosY, false));
                break;
            case 2:
            case 3:
                break;
            default:
                break;
        }
    }

    private void CalculateCoachmarkPositions()
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            leftToolbarCoachmarkPosX = selectionFrame.Bounds.Right;
            leftToolbarCoachmarkPosY = selectionFrame.Bounds.Bottom;
        }
        else
        {
            // For bounds x=0, y=10, width 60, height 200, this gives the anchor (60, 110).
            leftToolbarCoachmarkPosX = left_toolbar_tablet_frame.Bounds.Right;
            leftToolbarCoachmarkPosY = left_toolbar_tablet_frame.Bounds.Center.Y;
        }
    }
}
