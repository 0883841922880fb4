using quasaBex.App.Shared.Enums;

namespace quasaBex.App.Shared.Models;

/// <summary>
/// One step of a coach-mark walkthrough.
/// </summary>
public class CoachMarkItem
{
    public int Index { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string ImgUrl { get; set; }
    /// <summary>
    /// ImgUrl and ImageSource are independent, so setting one leaves the other as it was.
    /// </summary>
    public ImageSource ImageSource { get; set; }
    public CoachMarkPointerPosition PointerPosition { get; set; }
    public double Left { get; set; }
    public double Top { get; set; }
}
