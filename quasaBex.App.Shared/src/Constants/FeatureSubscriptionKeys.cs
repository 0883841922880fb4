/*
 * Holds string keys that identify subscription-gated features.
 */
namespace quasaBex.App.Shared.Constants
{
    public class FeatureSubscriptionKeys
    {
        public const string Quilting_BordersAndSashing_Modify = "quilting-borders-sashes-add-edit-del";
    }
}
