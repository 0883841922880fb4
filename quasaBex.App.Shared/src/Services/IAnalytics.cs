using System;
using System.Collections.Generic;

namespace quasaBex.App.Shared.Services
{
    public interface IAnalytics
    {
        /// <summary>
        /// When false, tracking calls are expected to send nothing.
        /// </summary>
        void SetEnabled(bool enabled);

        /// <summary>
        /// Track an event.
        /// </summary>
        /// <remarks>
        /// Make sure to use only short, snake_case event names that are valid in
        /// all analytics systems. While event names can be up to 256 characters
        /// long, all event names must start with a letter, and can only contain
        /// alphanumeric characters and underscores. Case-sensitive.
        /// </remarks>
        /// <param name="name">Event name.</param>
        /// <param name="parameters">Optional extra information for the event.</param>
        void TrackEvent(string name, IDictionary<string, object> parameters = null);

        /// <summary>
        /// A null screenName leaves the name to be derived by the implementation.
        /// </summary>
        void TrackScreenView(Type screenClass, string screenName = null);
    }
}
