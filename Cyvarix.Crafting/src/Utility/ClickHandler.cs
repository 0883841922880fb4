/*
 * Keeps one lazily created instance whose IsDoubleClick compares the current time with the time of
 * the previous call.
 */
using System;

namespace Cyvarix.Crafting.Utility
{
    public class ClickHandler
    {
        private static ClickHandler instance;
        public bool IsClickActive { get; set; }
        private DateTime lastClickTime = DateTime.MinValue;
        private readonly int discardThresholdMilliseconds = 1000;

        private ClickHandler()
        {
        }

        public static ClickHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ClickHandler();
                }
                return instance;
            }
        }

        public bool IsDoubleClick()
        {
            DateTime timeNow = DateTime.Now;
            double difference = (timeNow - lastClickTime).TotalMilliseconds;
            lastClickTime = timeNow;
            // Every call updates lastClickTime, so three calls 400 ms apart return false, true,
            // true; the first call measures from DateTime.MinValue and returns false.
            return (difference < discardThresholdMilliseconds ? true : false);
        }
    }
}
