/*
 * Holds one step's values as plain settable properties with no logic; Embroidery and Image are
 * typed as object, so callers decide what they contain.
 */
namespace quasaBex.ProjectReader.Models
{
    public class ProjectStep
    {
        public string ID { get; set; }
        public int StepIndex { get; set; }
        public string SewableID { get; set; }
        public string Stitch { get; set; }
        public object Embroidery { get; set; }
        public object Image { get; set; }
        public string Steps { get; set; }
        public string Video { get; set; }
    }
}
