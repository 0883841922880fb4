/*
 * Implements the analytics interface with no effect: enabling, event tracking and screen-view
 * tracking each return at once without storing or sending anything.
 */
namespace quasaBex.App.Shared.Services
{
    public class Analytics : IAnalytics
    {
        void IAnalytics.SetEnabled(bool enabled)
        {
            return;
        }

        void IAnalytics.TrackEvent(string name, IDictionary<string, object> parameters)
        {
            return;
        }

        void IAnalytics.TrackScreenView(Type? screenClass, string screenName)
        {
            return;
        }
    }
}
