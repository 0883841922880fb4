/*
 * Stores a pan center and zoom percentage as plain values, without validation or change
 * notification.
 */
namespace quasaBex.Quilting.Models.Print;

public class QuiltMapsState
{
    public float PanCenterX { get; set; }			
    public float PanCenterY { get; set; }
    public float ZoomPercentage { get; set; }
}
