/*
 * Satisfies IAnalytics on macOS with empty members, so enabling, event tracking and screen views
 * are accepted and record nothing.
 */
using System;
using System.Collections.Generic;
using EmbroideryApp.Services;

namespace EmbroideryApp.macOs.Services
{
    public class Analytics : IAnalytics
    {
        public void SetEnabled(bool enabled)
        {
        }
        public void TrackEvent(string name, IDictionary<string, object> parameters = null)
        {
        }

        public void TrackScreenView(Type screenClass, string screenName = null)
        {
        }
    }
}
