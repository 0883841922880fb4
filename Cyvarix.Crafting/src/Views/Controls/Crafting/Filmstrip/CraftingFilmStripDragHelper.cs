/*
 * Turns pan gestures on film-strip frames into drag starts. It reads the pointer position from the
 * ICoordinates dependency service rather than from the gesture's own offsets. Once the pointer has
 * moved far enough from where the pan began, it runs FilmStripDragStarting on the nearest ancestor
 * CraftingMachineCanvasPageViewModel, passing the frame's binding context. All state sits in
 * static fields, so every frame shares one gesture at a time.
 */
using System.Drawing;
using Point = System.Drawing.Point;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;

public class CraftingFilmStripDragHelper {

    #region Private Methods

    /// <summary>
    /// Shared by all frames; a Started event on any frame overwrites both positions.
    /// </summary>
    internal static Point lastPanPosition =  new Point(0, 0);
    internal static Point startPanPosition = new Point(0, 0);
    /// <summary>
    /// isStarted marks a pan that has begun but not yet crossed the threshold, and isDragging is
    /// set once it has. Together they make the command run at most once per pan.
    /// </summary>
    internal static bool isDragging = false;
    internal static bool isStarted = false;
    
    internal static void HandleFramePanGesture(object sender, PanUpdatedEventArgs e)
    {
        if (sender is Frame frame)
        {
            var item = frame.BindingContext;

            // Without a matching ancestor view model or a registered ICoordinates service, the
            // gesture is ignored entirely.
            var viewModel = FindParentViewModel(frame);
            if (viewModel != null)
            {
                var coordinates = DependencyService.Get<Services.ICoordinates>();
                if (coordinates != null)
                {
                    Point pointerPosition = coordinates.GetMousePointerCoordinates();
                    int mousePointerCoordinatesX = pointerPosition.X;
                    int mousePointerCoordinatesY = pointerPosition.Y;

                    switch (e.StatusType)
                    {
                        case GestureStatus.Started:
                    
                            lastPanPosition = new Point(mousePointerCoordinatesX, mousePointerCoordinatesY);
                            startPanPosition = new Point(mousePointerCoordinatesX, mousePointerCoordinatesY);
                            isDragging = false;
                            isStarted = true;
                            break;
                    
                        case GestureStatus.Running:

                            // Example: with a start of (100,100), a Running event at (130,140) is
                            // exactly 50 away, so the drag starts. At (120,130) the distance is
                            // about 36, so nothing happens yet.
                            if (isStarted && isDragging == false)
                            {
                                bool shouldConsider = ShouldConsiderPanGesture(mousePointerCoordinatesX, mousePointerCoordinatesY);
                                if (shouldConsider)
                                {
                                    isStarted = false;
                                    isDragging = true;
                                    viewModel.FilmStripDragStarting.Execute(item);
                                }
                            }
                            
                            // lastPanPosition is only tracked once a drag is under way.
                            if (isDragging == false)
                                break;
                            
                            lastPanPosition = new Point(mousePointerCoordinatesX, mousePointerCoordinatesY);
                            break;
                    
                        case GestureStatus.Completed:
                            // Completed leaves both flags as they are; only the next Started
                            // resets them.
                            if (isDragging == true)
                            {
                                lastPanPosition = new Point(mousePointerCoordinatesX, mousePointerCoordinatesY);
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts from the element's parent, not the element itself, and returns the first ancestor
    /// whose binding context is the canvas page view model, or null at the root.
    /// </summary>
    private static CraftingMachineCanvasPageViewModel? FindParentViewModel(Element? element)
    {
        Element? parent = element.Parent;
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

    /// <summary>
    /// Compares the straight-line distance from startPanPosition, in the coordinate space
    /// ICoordinates reports, against a fixed limit. A distance exactly at the limit already counts.
    /// </summary>
    private static bool ShouldConsiderPanGesture(int currentX, int currentY)
    {
        try
        {
            // Calculate the distance between the current position and the start position
            double distance = Math.Sqrt(Math.Pow(currentX - startPanPosition.X, 2) + Math.Pow(currentY - startPanPosition.Y, 2));

            // Define a threshold for considering a gesture as intentional
            double threshold = 50;

            // Check if the distance reaches the threshold
            return distance >= threshold;
        }
        catch (Exception ex)
        {
            return false;
        }
        
    }
    #endregion
}
