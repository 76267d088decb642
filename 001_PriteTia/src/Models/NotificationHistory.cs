/*
 * Notification record whose FormattedSentDateTime is recomputed on every read by
 * StringHelpers.GetDateString, which receives SentDateTime for both date arguments.
 */
using System;
using PriteTia.Helpers;

namespace PriteTia.Models
{
    public class NotificationHistory
    {
        public string MessageTitle { get; set; }
        public string MessageBody { get; set; }
        public string MessageUrl { get; set; }
        public DateTime SentDateTime { get; set; }
        public bool IsExpired { get; set; }
        public string FormattedSentDateTime => StringHelpers.GetDateString(SentDateTime, SentDateTime, true, true);
    }
}
