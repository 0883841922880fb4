/*
 * Holds exactly one Border through a public, settable property.
 */
namespace quasaBex.Quilting.Models
{
    public class Borders 
    {
        public Border Border { get; set; }
    }
}
