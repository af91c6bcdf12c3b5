// Stand-in for GameAnalyticsSDK (GameAnalytics, an analytics service): nothing is sent; every event is
// kept in GameAnalytics.Events and printed "[analytics] ...".
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GA_Progression
    {
        public enum GAProgressionStatus
        {
            Undefined,
            Start,
            Complete,
            Fail
        }
    }

    public class GA_Error
    {
        public enum GAErrorSeverity
        {
            Undefined,
            Debug,
            Info,
            Warning,
            Error,
            Critical
        }
    }

    public static class GameAnalytics
    {
        /// <summary>
        /// Every event given so far, as printed (without the tag).
        /// </summary>
        public static readonly List<string> Events = new List<string>();

        public static void NewDesignEvent(string eventId)
        {
            Add("design " + eventId);
        }

        public static void NewDesignEvent(string eventId, float value)
        {
            Add("design " + eventId + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Add("business " + itemType + ":" + itemId + " " + amount + " " + currency + " (" + cartType + ")");
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, int score)
        {
            Add("progression " + status + ":" + progression01 + " score " + score);
        }

        public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
        {
            Add("error " + severity + ": " + message);
        }

        /// <summary>
        /// Every event is kept as given, with no check of its ids; the GameAnalytics SDK validates
        /// ids and drops events that break its rules.
        /// </summary>
        private static void Add(string text)
        {
            Events.Add(text);
            StandIn.Print("analytics", text);
        }
    }
}
