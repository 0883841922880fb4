/*
 * Tracks the toolbar's item elements through weak references, so that a ToolbarItems model can be
 * mapped back to the element bound to it. The constructor registers with WeakReferenceMessenger
 * for coach-mark messages. When a message arrives, the coach-mark position is recomputed from the
 * current frame bounds before any event is raised, so the coordinates match the layout at that
 * moment. Only index 1 raises ToolBarViewCoachMarkIndexChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using ElementEventArgs = Microsoft.Maui.Controls.ElementEventArgs;

namespace Cyvarix.Crafting.Views.Controls;

public partial class ToolbarView
{
    double leftToolbarCoachmarkPosX;
    double leftToolbarCoachmarkPosY;

    public event EventHandler<CoachMarksIndexChangedEventArgs> ToolBarViewCoachMarkIndexChanged;

    /// <summary>
    /// Weak references keep the list from holding elements alive; a collected element's entry stays
    /// until a removal rebuilds the list.
    /// </summary>
    List<WeakReference<Element>> _lookup = new List<WeakReference<Element>>();

    public ToolbarView()
    {
        InitializeComponent();

        RegisterMessengers();
    }

    public double GetScrollY()
    {
        return scrollView?.ScrollY ?? 0;
    }

    void OnToolbarItemAdded(object sender, ElementEventArgs e)
    {
        var element = e.Element;
        if (element is not null)
        {
            _lookup.Add(new WeakReference<Element>(element));
        }
    }

    void OnToolbarItemRemoved(object sender, ElementEventArgs e)
    {
        var elem = e.Element;
        if (elem is not null)
        {
            // Entries whose target was already collected are kept too; only references to the
            // removed element are dropped.
            _lookup = _lookup.Where(item => !item.TryGetTarget(out Element target) || target != elem).ToList();
        }
    }

    public Element LookupElementByItem(ToolbarItems item)
    {
        // Live elements bound to a ToolbarItems are paired with it; dead or unbound entries get a
        // null item, so they can never match a non-null item.
        var elements = _lookup.Select(elem =>
        {
            if (elem.TryGetTarget(out Element target))
            {
                if (target.BindingContext is ToolbarItems bindingTarget)
                {
                    return (bindingTarget, target);
                }
                else
                {
                    return (null, target);
                }
            }
            else
            {
                return (null, null);
            }
        }).Where(x => { return item is not null && x.Item1 == item; });

        // Returns the earliest-added match, or null when the item is null or unknown.
        if (elements.Count() > 0)
        {
            return elements.First().Item2;
        }

        return null;
    }

    private void RegisterMessengers()
    {
        try
        {
            // Skipping registration when one exists keeps a repeated call from registering this
            // view twice.
            if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
            {
                WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                {
                    TriggerCoachMarkIndexChangedEvent(message.Index);
                });
            }
        }
        catch (Exception)
        {
        }
    }

    private void TriggerCoachMarkIndexChangedEvent(int index)
    {
        CalculateCoachmarkPositions();
        switch (index)
        {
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
        // Desktop uses selectionFrame's bottom-right corner. Other platforms use the right edge of
        // the tablet frame at its vertical centre; for example, Y 100 and height 40 give Y 120.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            leftToolbarCoachmarkPosX = selectionFrame.Bounds.Right;
            leftToolbarCoachmarkPosY = selectionFrame.Bounds.Bottom;
        }
        else
        {
            leftToolbarCoachmarkPosX = left_toolbar_tablet_frame.Bounds.Right;
            leftToolbarCoachmarkPosY = left_toolbar_tablet_frame.Bounds.Center.Y;
        }
    }
}
