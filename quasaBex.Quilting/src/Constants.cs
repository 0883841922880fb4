namespace quasaBex.Quilting;

public static class Constants
{
	/// <summary>The latest snapshot of the quilt as drawn on the canvas.</summary>
	public static ImageSource ImageSourceFinal { get; set; }
}
