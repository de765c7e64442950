using System.Collections.Generic;

namespace DataNirvana.AppHelper
{
    public static class FeedbackHelper
    {
        /// <summary>
        /// Keys are the feedback type numbers, values their localised names.
        /// </summary>
        public static Dictionary<string, string> FeedbackType { get; set; }

        public static int GetFeedbackType(string key)
        {
            int feedbackType = 0;
            int.TryParse(key, out feedbackType);
            return feedbackType;
        }
    }
}
