/*
 * Turns pan gestures on film strip frames into a drag start for the canvas page view model.
 * Position comes from the ICoordinates service's pointer coordinates rather than from the
 * gesture's own offsets. Progress is kept in static fields shared by every frame. Started records
 * the start point, Running fires FilmStripDragStarting once the pointer is 50 units away from it,
 * and Completed only updates the last position.
 */
using CraftingDocumentNS;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Drawing;

namespace EmbroideryApp.Views.Controls.Crafting.Filmstrip;

public class CraftingFilmStripDragHelper
{
    /// <summary>
    /// These fields are static, so only one pan is tracked at a time; isDragging stays true after
    /// Completed until the next Started resets it.
    /// </summary>
    internal static System.Drawing.Point lastPanPosition;
    internal static System.Drawing.Point startPanPosition;
    internal static bool isDragging = false;
    internal static bool isStarted = false;

    internal static void HandleFramePanGesture(object sender, PanUpdatedEventArgs e)
    {
        if (sender is Frame frame)
        {
            // The frame's BindingContext is passed to FilmStripDragStarting as the dragged item.
            var filmStripItem = frame.BindingContext;
            var viewModel = FindParentViewModel(frame);
            if (viewModel != null)
            {
                var coordinates = DependencyService.Get<ICoordinates>();
                // Without a registered ICoordinates service the gesture is ignored entirely.
                if (coordinates == null)
                {
                    return;
                }

                var point = coordinates.GetMousePointerCoordinates();

                int currentX = point.X;
                int currentY = point.Y;

                switch (e.StatusType)
                {
                    case Microsoft.Maui.GestureStatus.Started:
                        lastPanPosition = new System.Drawing.Point(currentX, currentY);
                        startPanPosition = new System.Drawing.Point(currentX, currentY);
                        isDragging = false; // Reset dragging status when a new pan starts
                        isStarted = true;
                        break;
                    case Microsoft.Maui.GestureStatus.Running:
                        // Clearing isStarted here makes the drag command fire at most once per
                        // gesture.
                        if (isStarted && !isDragging && ShouldConsiderPanGesture(currentX, currentY))
                        {
                            isStarted = false;
                            isDragging = true; // Set dragging flag when pan gesture is detected
                            viewModel.FilmStripDragStarting.Execute(filmStripItem);
                        }
                        if (isDragging)
                        {
                            lastPanPosition = new System.Drawing.Point(currentX, currentY); // Update last pan position
                        }
                        break;
                    case Microsoft.Maui.GestureStatus.Completed:
                        if (isDragging)
                        {
                            // Update last pan position
                            lastPanPosition = new System.Drawing.Point(currentX, currentY);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The search starts at the element's parent, not the element itself, and returns the first
    /// ancestor whose BindingContext is the canvas page view model, or null.
    /// </summary>
    private static CraftingMachineCanvasPageViewModel FindParentViewModel(Element element)
    {
        var parent = element.Parent;
        while (parent != null)
        {
            if (parent.BindingContext is CraftingMachineCanvasPageViewModel viewModel)
            {
                return viewModel;
            }
            parent = parent.Parent;
        }
        return null;
    }

    // Method to determine if a pan gesture should be considered
    private static bool ShouldConsiderPanGesture(int currentX, int currentY)
    {
        // Calculate the distance moved since the gesture started
        double distanceMoved = Math.Sqrt(Math.Pow(currentX - startPanPosition.X, 2) + Math.Pow(currentY - startPanPosition.Y, 2));

        try
        {
            // For example, a start of (100,100) and a pointer at (130,140) give sqrt(30²+40²) =
            // 50, which meets the threshold and starts the drag.
            double panThreshold = 50;

            // Consider the pan gesture if the distance moved exceeds the threshold
            return distanceMoved >= panThreshold;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
